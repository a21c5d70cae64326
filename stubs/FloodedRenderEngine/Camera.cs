// Stand-in for the game maker's FloodedRenderEngine.SceneItems.Camera: keeps what the game sets
// and gives the world-to-screen transform that puts Position at the screen centre.
using System;
using Microsoft.Xna.Framework;

namespace FloodedRenderEngine.SceneItems
{
    public class Camera
    {
        public Vector2 Position;
        public bool Enabled;
        public Point ViewPortPosition;
        public Point ViewPortSize;
        public Vector2 ZoomTarget = Vector2.One;
        public int ViewPortIndex;

        public Vector2 ScreenCenter
        {
            get { return new Vector2(ViewPortSize.X, ViewPortSize.Y) * 0.5f; }
        }

        public Matrix Transform
        {
            get
            {
                return Matrix.CreateTranslation(-Position.X, -Position.Y, 0f)
                    * Matrix.CreateScale(ZoomTarget.X, ZoomTarget.Y, 1f)
                    * Matrix.CreateTranslation(ScreenCenter.X, ScreenCenter.Y, 0f);
            }
        }

        /// <summary>The transform is computed on demand, so there is nothing to advance.</summary>
        public void Update(float elapsedSeconds)
        {
        }

        /// <summary>True when a circle of the given radius around the world point touches the view.</summary>
        public bool OnScreen(Vector2 position, float radius)
        {
            Vector2 half = ScreenCenter / ZoomTarget;
            return Math.Abs(position.X - Position.X) <= half.X + radius
                && Math.Abs(position.Y - Position.Y) <= half.Y + radius;
        }
    }
}
