/*
 * Draws one tile of the default material through a single reusable DrawRequest. The sprite either
 * moves by Velocity or scrolls by ScrollSpeed. When it scrolls horizontally, Update wraps X back
 * to 0 after one tile width, and Draw adds a second copy one width behind so no gap shows. A
 * nonzero Velocity makes Update ignore ScrollSpeed. The shorter constructors chain to the full
 * one, defaulting the pivot to 0.5 relative and the scroll speed to zero; two also set absCoords
 * to true.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed class ScrollingSprite
{
    protected int TileIndex;
    protected FloodedRenderEngine.Drawing.DrawRequest Request;
    protected int Layer;
    protected FloodedRenderEngine.Drawing.DrawingBlendingType BlendingType;
    public Vector2 Velocity;
    public Vector2 ScrollSpeed;

    public ScrollingSprite(string ImageName, Vector2 pos, int DrawLayer, FloodedRenderEngine.Drawing.DrawingBlendingType BType)
        : this(ImageName, pos, new Vector2(0.5f), true, true, Vector2.Zero, DrawLayer, BType)
    {
    }
    public ScrollingSprite(string ImageName, Vector2 pos, bool absCoords, int DrawLayer, FloodedRenderEngine.Drawing.DrawingBlendingType BType)
        : this(ImageName, pos, new Vector2(0.5f), true, absCoords, Vector2.Zero, DrawLayer, BType)
    {
    }
    public ScrollingSprite(string ImageName, Vector2 pos, Vector2 pivot, bool isPivotRelative, int DrawLayer, FloodedRenderEngine.Drawing.DrawingBlendingType BType)
        : this(ImageName, pos, pivot, isPivotRelative, true, Vector2.Zero, DrawLayer, BType)
    {
    }

    public ScrollingSprite(string ImageName, Vector2 pos, Vector2 pivot, bool isPivotRelative, bool absCoords, Vector2 initSpeed, int DrawLayer, FloodedRenderEngine.Drawing.DrawingBlendingType BType)
    {
        Layer = DrawLayer;
        BlendingType = BType;
        ScrollSpeed = initSpeed;

        // Load the image
        TileIndex = NetworkScoreComponent.DefaultMaterial.GetTileByName(ImageName).TileIndex;
        Request = new FloodedRenderEngine.Drawing.DrawRequest();
        Request.texture = NetworkScoreComponent.DefaultMaterial.Texture;
        Request.sourceRectangle = NetworkScoreComponent.DefaultMaterial.Tiles[TileIndex].SourceRectangle;
        Request.pivot = pivot;
        Request.isPivotRelative = isPivotRelative;
        Request.tint = Color.White;
        Request.scaleRatio = new Vector2(1.0f);
        Request.rotation = 0.0f;
        Request.position = pos;
        // absCoords is passed through as the request's IgnoreCamera flag.
        Request.IgnoreCamera = absCoords;
    }

    #region Update Function
    public void Update(float elapsedTime)
    {
        // Update Image
        Request.sourceRectangle = NetworkScoreComponent.DefaultMaterial.Tiles[TileIndex].SourceRectangle;

        // Velocity takes priority; ScrollSpeed applies only while Velocity is zero.
        if (Velocity.Length() > 0.0f)
        {
            Request.position += Velocity * elapsedTime;
        }
        else if (ScrollSpeed.Length() > 0.0f)
        {
            Request.position += ScrollSpeed * elapsedTime;
            // The wrap sets X to 0 rather than subtracting the width. For example, with width 256,
            // X 250, speed 100 and dt 0.1, X reaches 260 and resets to 0, dropping the extra 4.
            if (ScrollSpeed.X > 0 && Request.position.X >= Request.sourceRectangle.Value.Width)
            {
                Request.position.X = 0.0f;
            }
            else if (ScrollSpeed.X < 0 && Request.position.X <= (-Request.sourceRectangle.Value.Width))
            {
                // The leftward case wraps at minus one width. A purely vertical scroll never
                // wraps.
                Request.position.X = 0.0f;
            }
        }
    }
    #endregion

    #region Draw Function
    public void Draw(float elapsedTime)
    {
        // Draw Image
        FloodedRenderEngine.Drawing.DrawingManager.DrawOnLayer(Request, Layer, BlendingType);

        // The second copy sits one tile width behind the direction of travel. For example, moving
        // right at X 100 with width 256, it draws at -156.
        if (ScrollSpeed.X != 0)
        {
            Vector2 previousPosition = Request.position;
            if (ScrollSpeed.X > 0)
            {
                Request.position = new Vector2(Request.position.X - Request.sourceRectangle.Value.Width, Request.position.Y);
            }
            else if (ScrollSpeed.X < 0)
            {
                Request.position = new Vector2(Request.position.X + Request.sourceRectangle.Value.Width, Request.position.Y);
            }
            FloodedRenderEngine.Drawing.DrawingManager.DrawOnLayer(Request, Layer, BlendingType);
            // The position is restored so Update keeps advancing the primary copy.
            Request.position = previousPosition;
        }
    }
    #endregion
}
