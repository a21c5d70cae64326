/*
 * Shows a title over one of seven selectable background images while the textures load on a
 * separate thread. LoadContent only starts that thread. The thread loads the textures and then
 * calls the base LoadContent, so the base class finishes loading after LoadContent has returned.
 * The active player cycles backgrounds left and right and leaves with Back. Draw centres the title
 * and background, fading them and sliding them upward with the transition, and adds a "CONTINUE"
 * footer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedData;
using FloodedRenderEngine.Drawing;
using static FloodedRenderEngine.SceneManager;
using Avoider;

sealed class LoadingScreen : GameScreen
{
    #region Fields

    /// <summary>
    /// Filled by loadAll with seven textures. colorSelection indexes it and wraps at both ends.
    /// </summary>
    Texture2D[] backgrounds;
    Texture2D ourTitle;
    int colorSelection;

    #endregion

    #region Initialization

    public LoadingScreen()
    {
        SetIsPopup(false);
        colorSelection = 0;
        SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
    }

    public override void LoadContent()
    {
        // LoadContent returns at once; the textures and the base LoadContent call come later from
        // this thread.
        System.Threading.Thread t = new System.Threading.Thread(loadAll);
        t.Start();
    }

    public override void UnloadContent()
    {
        // Drops the references so the textures can be collected.
        backgrounds = null;
        ourTitle = null;
        base.UnloadContent();
    }

    #endregion

    public override void HandleInput(InputState input)
    {
        if (input.BackPressed(NetworkScoreComponent.ActivePlayerIndex))
        {
            ExitScreen();
        }
        else if (input.IsButtonPressed(Buttons.DPadRight, NetworkScoreComponent.ActivePlayerIndex) || input.IsButtonPressed(Buttons.LeftThumbstickRight, NetworkScoreComponent.ActivePlayerIndex))
        {
            // Wraps around: right from index 6 goes to 0.
            colorSelection++;
            if (colorSelection >= backgrounds.Length) colorSelection = 0;
        }
        else if (input.IsButtonPressed(Buttons.DPadLeft, NetworkScoreComponent.ActivePlayerIndex) || input.IsButtonPressed(Buttons.LeftThumbstickLeft, NetworkScoreComponent.ActivePlayerIndex))
        {
            colorSelection--;
            // Left from index 0 goes to the last index, 6.
            if (colorSelection < 0) colorSelection = backgrounds.Length - 1;
        }
        
        base.HandleInput(input);
    }

    #region Update and Draw

    public override void Update(float elapsedSeconds, bool otherActive, bool covered)
    {
        base.Update(elapsedSeconds, otherActive, covered);
    }

    public override void Draw(float elapsedSeconds)
    {
        // The transition position is squared and then scaled by -20 pixels, easing the slide. For
        // example, 0.5 gives -5 and 1 gives -20, so content moves upward as the screen
        // transitions.
        float transitionOffset = (float)Math.Pow(GetTransitionPosition(), 2);
        float offset = -transitionOffset * 20f;

        DrawingManager.DrawOnHudLayer(
        ourTitle,
        new Vector2(NetworkScoreComponent.BackBufferSize.X * 0.5f, NetworkScoreComponent.BackBufferSize.Y * 0.5f + offset),
        null,
        Color.White * GetTransitionAlpha(),
        0f,
        new Vector2(ourTitle.Width * 0.5f, ourTitle.Height * 0.5f),
        1f,
        SpriteEffects.None,
        0f,
        1);

        DrawingManager.DrawOnHudLayer(
        backgrounds[colorSelection],
        new Vector2(NetworkScoreComponent.BackBufferSize.X * 0.5f, NetworkScoreComponent.BackBufferSize.Y * 0.5f + offset),
        null,
        Color.White * GetTransitionAlpha(),
        0f,
        new Vector2(backgrounds[colorSelection].Width * 0.5f, backgrounds[colorSelection].Height * 0.5f),
        1f,
        SpriteEffects.None,
        0f,
        1);

        // The footer sits 150 px from the left and 100 px above the bottom. Text starts after half
        // the icon width, which matches the icon's 0.5 draw scale, plus a 10 px gap.
        Vector2 Footer = new Vector2(150, NetworkScoreComponent.BackBufferSize.Y - 100);

        DrawingManager.DrawOnHudLayer(
            GetScreenManager().IconTexture,
            Footer,
            null,
            Color.White * GetTransitionAlpha(),
            0f,
            Vector2.Zero,
            0.5f,
            SpriteEffects.None,
            0f,
            1);

        string text = "CONTINUE";
        Footer.X += (GetScreenManager().IconTexture.Width * 0.5f + 10f);

        DrawingManager.DrawOnHudLayer(
            GetScreenManager().GetPrimaryFont(),
            text,
            Footer,
            new Color(150, 189, 39) * GetTransitionAlpha(),
            0f, Vector2.Zero, 0.7f,
            SpriteEffects.None, 0f, 1);

        base.Draw(elapsedSeconds);
    }
    #endregion

    #region Async Methods

    /// <summary>
    /// Runs on the loading thread, after every texture field has been assigned.
    /// </summary>
    void finishLoading()
    {
        base.LoadContent();
    }

    void loadAll()
    {
        // Textures are loaded by content name, and the title is loaded last.
        backgrounds = new Texture2D[7];
        backgrounds[0] = GetScreenManager().GetContent().Load<Texture2D>("Background_Green");
        backgrounds[1] = GetScreenManager().GetContent().Load<Texture2D>("Background_Orange");
        backgrounds[2] = GetScreenManager().GetContent().Load<Texture2D>("Background_LightBlue");
        backgrounds[3] = GetScreenManager().GetContent().Load<Texture2D>("Background_Purple");
        backgrounds[4] = GetScreenManager().GetContent().Load<Texture2D>("Background_Dark");
        backgrounds[5] = GetScreenManager().GetContent().Load<Texture2D>("Background_Red");
        backgrounds[6] = GetScreenManager().GetContent().Load<Texture2D>("Background_BlueWhite");
        ourTitle = GetScreenManager().GetContent().Load<Texture2D>("_FinalTitle");

        finishLoading();
    }
    #endregion
}
