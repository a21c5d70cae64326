// Stand-in for the game maker's FloodedRenderEngine.Drawing: a plain queue of draw requests that
// is sorted by layer and drawn with MonoGame's SpriteBatch when FloodedCore.RenderIceCream runs.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.SceneItems;

namespace FloodedRenderEngine.Drawing
{
    public enum DrawingBlendingType
    {
        AlphaBlend = 0,
        Additive = 1,
        NonPremultiplied = 2,
        AlphaNonPremultiplied = 3,
    }

    /// <summary>
    /// One sprite or text. A relative pivot is a fraction of the source (or text) size; with
    /// IgnoreCamera the position is in screen space.
    /// </summary>
    public struct DrawRequest
    {
        public Texture2D texture;
        public SpriteFont font;
        public string text;
        public Vector2 position;
        public Rectangle? sourceRectangle;
        public Color tint;
        public float rotation;
        public Vector2 pivot;
        public bool isPivotRelative;
        public Vector2 scaleRatio;
        public SpriteEffects effects;
        public bool IgnoreCamera;

        public DrawRequest(Texture2D texture, Vector2 position, bool ignoreCamera, float rotation, Vector2 scaleRatio, Color tint)
            : this(texture, position, Vector2.Zero, false, ignoreCamera, rotation, scaleRatio, tint)
        {
        }

        public DrawRequest(Texture2D texture, Vector2 position, Vector2 pivot, bool isPivotRelative, bool ignoreCamera, float rotation, Vector2 scaleRatio, Color tint)
            : this(texture, position, ignoreCamera, null, rotation, scaleRatio, pivot, isPivotRelative, tint, false, false, null)
        {
        }

        public DrawRequest(SpriteFont font, string text, Vector2 position, bool ignoreCamera, float rotation, Vector2 scaleRatio, Color tint)
            : this(null, position, ignoreCamera, null, rotation, scaleRatio, Vector2.Zero, false, tint, false, false, null)
        {
            this.font = font;
            this.text = text;
        }

        /// <summary>The effect is accepted and not applied.</summary>
        public DrawRequest(Texture2D texture, Vector2 position, bool ignoreCamera, Rectangle? sourceRectangle, float rotation, Vector2 scaleRatio,
            Vector2 pivot, bool isPivotRelative, Color tint, bool flipHorizontally, bool flipVertically, Effect effect)
        {
            this.texture = texture;
            font = null;
            text = null;
            this.position = position;
            this.sourceRectangle = sourceRectangle;
            this.tint = tint;
            this.rotation = rotation;
            this.pivot = pivot;
            this.isPivotRelative = isPivotRelative;
            this.scaleRatio = scaleRatio;
            effects = (flipHorizontally ? SpriteEffects.FlipHorizontally : SpriteEffects.None)
                | (flipVertically ? SpriteEffects.FlipVertically : SpriteEffects.None);
            IgnoreCamera = ignoreCamera;
        }
    }

    /// <summary>
    /// Keeps the draw requests of one frame. World requests are placed through the camera that is
    /// active when they are queued; HUD requests are in screen space and lie over every world
    /// layer. Within each, Render draws higher layers first, so layer 1 lies over layer 5, and
    /// keeps the queue order within a layer.
    /// </summary>
    public static class DrawingManager
    {
        private struct QueuedDraw
        {
            public DrawRequest Request;
            public int Layer;
            public BlendState Blend;
            public Matrix Transform;
            public bool Hud;
        }

        private static readonly List<QueuedDraw> queue = new List<QueuedDraw>();
        private static GraphicsDevice device;
        private static SpriteBatch spriteBatch;
        private static Texture2D whitePixel;

        public static Camera[] Cameras = { new Camera(), new Camera(), new Camera(), new Camera(), new Camera() };
        public static int ActiveDrawingCamera;
        public static bool IgnoreClearBeforeRendering;
        public static RenderTargetManager RenderTargetManager;

        public static void Intialize()
        {
            queue.Clear();
        }

        /// <summary>The three flags are accepted and not used.</summary>
        public static void LoadContent(GraphicsDevice graphicsDevice, bool flag1, bool flag2, bool flag3)
        {
            device = graphicsDevice;
            spriteBatch = new SpriteBatch(graphicsDevice);
            whitePixel = new Texture2D(graphicsDevice, 1, 1);
            whitePixel.SetData(new[] { Color.White });
            RenderTargetManager = new RenderTargetManager(graphicsDevice);
        }

        public static void DrawOnLayer(DrawRequest request, int layer, DrawingBlendingType blending)
        {
            Matrix transform = request.IgnoreCamera ? Matrix.Identity : Cameras[ActiveDrawingCamera].Transform;
            Queue(request, layer, blending, transform, false);
        }

        public static void DrawOnHudLayer(DrawRequest request, int layer, DrawingBlendingType blending)
        {
            Queue(request, layer, blending, Matrix.Identity, true);
        }

        public static void DrawOnHudLayer(Texture2D texture, Vector2 position, Color color, int layer)
        {
            DrawOnHudLayer(texture, position, null, color, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f, layer);
        }

        public static void DrawOnHudLayer(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth, int layer = 0)
        {
            DrawOnHudLayer(texture, position, sourceRectangle, color, rotation, origin, new Vector2(scale), effects, layerDepth, layer);
        }

        /// <summary>layerDepth is accepted; the order comes from the layer alone.</summary>
        public static void DrawOnHudLayer(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
            Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth, int layer = 0)
        {
            DrawRequest request = new DrawRequest(texture, position, true, sourceRectangle, rotation, scale, origin, false, color, false, false, null);
            request.effects = effects;
            Queue(request, layer, DrawingBlendingType.AlphaBlend, Matrix.Identity, true);
        }

        public static void DrawOnHudLayer(SpriteFont font, string text, Vector2 position, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth, int layer = 0)
        {
            DrawRequest request = new DrawRequest(font, text, position, true, rotation, new Vector2(scale), color);
            request.pivot = origin;
            request.effects = effects;
            Queue(request, layer, DrawingBlendingType.AlphaBlend, Matrix.Identity, true);
        }

        /// <summary>A screen-space rectangle is a HUD request, a world one is placed by the camera.</summary>
        public static void DrawFilledRectangle(int layer, Vector2 position, Vector2 size, Color color, bool ignoreCamera, DrawingBlendingType blending)
        {
            DrawRequest request = new DrawRequest(whitePixel, position, ignoreCamera, 0f, size, color);
            if (ignoreCamera)
            {
                DrawOnHudLayer(request, layer, blending);
            }
            else
            {
                DrawOnLayer(request, layer, blending);
            }
        }

        /// <summary>GPU particles are not simulated; nothing is drawn.</summary>
        public static void DrawGPUParticles(int layer)
        {
        }

        private static void Queue(DrawRequest request, int layer, DrawingBlendingType blending, Matrix transform, bool hud)
        {
            BlendState blend = blending switch
            {
                DrawingBlendingType.Additive => BlendState.Additive,
                DrawingBlendingType.NonPremultiplied or DrawingBlendingType.AlphaNonPremultiplied => BlendState.NonPremultiplied,
                _ => BlendState.AlphaBlend,
            };
            queue.Add(new QueuedDraw { Request = request, Layer = layer, Blend = blend, Transform = transform, Hud = hud });
        }

        /// <summary>Draws the queue into the current render target and empties it.</summary>
        internal static void Render()
        {
            if (!IgnoreClearBeforeRendering)
            {
                device.Clear(Color.Black);
            }

            bool begun = false;
            BlendState blend = null;
            Matrix transform = Matrix.Identity;
            // OrderBy and ThenByDescending are stable sorts.
            foreach (QueuedDraw draw in queue.OrderBy(d => d.Hud).ThenByDescending(d => d.Layer))
            {
                if (!begun || draw.Blend != blend || draw.Transform != transform)
                {
                    if (begun)
                    {
                        spriteBatch.End();
                    }
                    blend = draw.Blend;
                    transform = draw.Transform;
                    spriteBatch.Begin(SpriteSortMode.Deferred, blend, null, null, null, null, transform);
                    begun = true;
                }

                DrawRequest r = draw.Request;
                if (r.font != null)
                {
                    Vector2 origin = r.isPivotRelative ? r.pivot * r.font.MeasureString(r.text) : r.pivot;
                    spriteBatch.DrawString(r.font, r.text, r.position, r.tint, r.rotation, origin, r.scaleRatio, r.effects, 0f);
                }
                else
                {
                    Rectangle source = r.sourceRectangle ?? r.texture.Bounds;
                    Vector2 origin = r.isPivotRelative ? r.pivot * new Vector2(source.Width, source.Height) : r.pivot;
                    spriteBatch.Draw(r.texture, r.position, source, r.tint, r.rotation, origin, r.scaleRatio, r.effects, 0f);
                }
            }
            if (begun)
            {
                spriteBatch.End();
            }
            queue.Clear();
        }
    }
}
