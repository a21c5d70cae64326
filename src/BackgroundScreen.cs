/*
 * Draws a full-screen panel that fades in or out, with a list of scrolling sprites drawn over it
 * through camera slot 0. The constructor builds that camera over the whole back buffer at zoom 1.
 * Update moves the opacity toward 1, or toward 0 while the static IsFadingOut flag is set. Draw
 * skips everything at zero opacity.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;

internal sealed class BackgroundScreen : GameScreen
{
    private List<ScrollingSprite> mTitleMoverCollection;
    /// <summary>
    /// Static, so code outside this screen can start the fade-out; each new screen clears it again.
    /// </summary>
    public static bool IsFadingOut;
    private float mOpacity;

    public BackgroundScreen()
      : base()
    {
        IsFadingOut = false;
        mOpacity = 0.0f;

        Camera camera = new Camera();
        camera.ViewPortPosition = Point.Zero;
        camera.ViewPortSize = NetworkScoreComponent.BackBufferSize;
        camera.ZoomTarget = new Vector2(1.0f);
        camera.ViewPortIndex = 0;
        camera.Enabled = true;

        camera.Position = camera.ScreenCenter;

        DrawingManager.Cameras[0] = camera;
    }

    public override void LoadContent()
    {
        mTitleMoverCollection = new List<ScrollingSprite>();
        base.LoadContent();
    }

    public override void UnloadContent()
    {
        base.UnloadContent();
    }

    public override void Update(float dt, bool otherScreenHasFocus, bool isScreenCovered)
    {
        if (IsFadingOut)
        {
            // Once fully faded out, Update returns early, so the sprites stop moving and
            // base.Update is no longer called.
            if (mOpacity == 0.0f)
            {
                return;
            }
            mOpacity = Math.Max(0.0f, mOpacity - dt);
        }
        else
        {
            // Opacity changes by dt per update, so a full fade takes one second; for example, four
            // updates of 0.25 take it from 0 to 1.
            mOpacity = Math.Min(1.0f, mOpacity + dt);
        }

        foreach (ScrollingSprite mover in mTitleMoverCollection)
        {
            mover.Update(dt);
        }

        base.Update(dt, otherScreenHasFocus, isScreenCovered);
    }

    public override void Draw(float dt)
    {
        if (mOpacity == 0.0f)
        {
            return;
        }
        DrawingManager.ActiveDrawingCamera = 0;

        DrawingManager.DrawOnHudLayer(GetScreenManager().PanelTexture, Vector2.Zero, Color.White * mOpacity, 2);

        foreach (ScrollingSprite mover in mTitleMoverCollection)
        {
            mover.Draw(dt);
        }

        // The HUD panel and sprites are drawn with camera 0 active; camera 4 is made active before
        // the base draw.
        DrawingManager.ActiveDrawingCamera = 4;
        base.Draw(dt);
    }
}
