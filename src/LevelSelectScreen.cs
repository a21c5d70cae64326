/*
 * Shows the levels as a horizontal row of panels. The active player moves between them with left
 * and right, starts one with A, or returns to the main menu with B. Names, preview pictures and
 * level numbers sit in three parallel lists, where index i in each list describes the same level.
 * DoLoadContent fills these lists on a separate thread, and HandleInput and Draw index them
 * directly. In trial mode only the first level can be started, and choosing any other level calls
 * the screen manager's SkipAhead instead.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FloodedRenderEngine.Drawing;
using Avoider;
#endregion

sealed class LevelSelectScreen : GameScreen
{
    /// <summary>
    /// Index of the highlighted level, kept between 0 and the last level by the left and right
    /// handling.
    /// </summary>
    private int mIndex;
    private List<string> mLevelNames;
    private List<Texture2D> mPicturesToLevels;
    /// <summary>
    /// Level number printed after each name and passed to GameplayScreen; the first level uses 1.
    /// </summary>
    private List<float> mLevelIndices;

    private Texture2D mPanelBackground;
    private Texture2D mSelectedPanelBackground;
    private Texture2D mWrongPanelBackground;

    public LevelSelectScreen()
    {
        SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));

        mIndex = 0;
    }

    /// <summary>
    /// Content is loaded on a background thread. The screen manager calls Draw and HandleInput
    /// only once DoLoadContent has filled the lists and set IsContentLoaded.
    /// </summary>
    public override void LoadContent()
    {
        // The thread is neither kept nor joined. DoLoadContent calls base.LoadContent itself after
        // setting every list and texture, so the base load also runs on that thread.
        Thread thread = new Thread(new ThreadStart(DoLoadContent));
        thread.Start();
    }

    public override void UnloadContent()
    {
        // The lists are still null if the screen is unloaded before the background load has
        // created them.
        if (mLevelNames != null) mLevelNames.Clear();
        mLevelNames = null;
        if (mPicturesToLevels != null) mPicturesToLevels.Clear();
        mPicturesToLevels = null;
        if (mLevelIndices != null) mLevelIndices.Clear();
        mLevelIndices = null;

        // Textures are only dereferenced here; they came from the screen manager's content manager
        // and are not disposed by this screen.
        mPanelBackground = null;
        mSelectedPanelBackground = null;
        mWrongPanelBackground = null;

        base.UnloadContent();
    }

    public override void HandleInput(InputState input)
    {
        // The else-if chain handles at most one of A, B, right or left per call, checked in that
        // order.
        if (input.IsButtonPressed(Buttons.A, NetworkScoreComponent.ActivePlayerIndex))
        {
            // Every level after the first is locked in trial mode, which matches the overlay that
            // Draw places on those pictures.
            if (NetworkScoreComponent.IsTrialMode && mIndex > 0)
            {
                GetScreenManager().SkipAhead();
            }
            else
            {
                // The world name is "World_" followed by the level name, so index 1 gives
                // "World_Fuzzy Town Hall" with number 2.
                GetScreenManager().AddScreen(new GameplayScreen("World_" + mLevelNames[mIndex], mLevelIndices[mIndex]));
            }
        }
        else if (input.IsButtonPressed(Buttons.B, NetworkScoreComponent.ActivePlayerIndex))
        {
            // The main menu is rebuilt here because MainMenuScreen.OnPlayChosen exits itself
            // before it adds this screen.
            ExitScreen();
            GetScreenManager().AddScreen(new MainMenuScreen());
        }
        else if (input.RightPressed(NetworkScoreComponent.ActivePlayerIndex))
        {
            // No wraparound: with three levels, pressing right at index 2 leaves the index at 2.
            mIndex = Math.Min(mLevelNames.Count - 1, (mIndex + 1));
        }
        else if (input.LeftPressed(NetworkScoreComponent.ActivePlayerIndex))
        {
            mIndex = Math.Max(0, (mIndex - 1));
        }

        base.HandleInput(input);
    }

    public override void Update(float deltaSeconds, bool otherScreenHasFocus,
                                                     bool coveredByOtherScreen)
    {
        base.Update(deltaSeconds, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void Draw(float deltaSeconds)
    {
        // Centre of the first preview picture. Each level moves it 350 pixels to the right, which
        // puts the centres at x 282, 632 and 982.
        Vector2 cMid = new Vector2(282, 270);
        for (int i = 0; i < mLevelNames.Count; i++)
        {
            float progress = 0.7f;
            // The border and label sit 200 pixels below the preview picture, which is drawn at
            // cMid itself.
            Vector2 offset = new Vector2(0, 200);
            float alpha = GetTransitionAlpha();

            if (mIndex == i)
            {
                DrawingManager.DrawOnHudLayer(
                    mSelectedPanelBackground,
                    cMid + offset,
                    null,
                    Color.White * alpha,
                    0.0f,
                    new Vector2(mPanelBackground.Width * 0.5f, mPanelBackground.Height * 0.5f),
                    1.1f,
                    SpriteEffects.None,
                    0.0f,
                    1);
            }
            else
            {
                DrawingManager.DrawOnHudLayer(
                    mPanelBackground,
                    cMid + offset,
                    null,
                    Color.White * alpha,
                    0.0f,
                    new Vector2(mPanelBackground.Width * 0.5f, mPanelBackground.Height * 0.5f),
                    1.1f,
                    SpriteEffects.None,
                    0.0f,
                    1);
            }

            // The origin is half the measured size of the name alone, so the name is centred and
            // the appended " - " and number extend to its right.
            Vector2 halfMeasure = GetScreenManager().GetPrimaryFont().MeasureString(mLevelNames[i]) * 0.5f;
            DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), mLevelNames[i] +
                " - " + mLevelIndices[i].ToString(), cMid + offset, Color.Black * alpha,
                0.0f, halfMeasure, progress, SpriteEffects.None, 0.0f, 1);

            DrawingManager.DrawOnHudLayer(
                mPicturesToLevels[i],
                cMid,
                null,
                Color.White * alpha,
                0.0f,
                new Vector2(mPicturesToLevels[i].Width * 0.5f, mPicturesToLevels[i].Height * 0.5f),
                1.0f,
                SpriteEffects.None,
                0.0f,
                1);

            if (NetworkScoreComponent.IsTrialMode && i > 0)
            {
                DrawingManager.DrawOnHudLayer(
                    mWrongPanelBackground,
                    cMid,
                    null,
                    Color.White * alpha,
                    0.0f,
                    new Vector2(mWrongPanelBackground.Width * 0.5f, mWrongPanelBackground.Height * 0.5f),
                    1.0f,
                    SpriteEffects.None,
                    0.0f,
                    1);
            }


            cMid.X += 350f;
        }

        // Both hints sit 100 pixels above the bottom of the back buffer: the select hint at x 150
        // and the back hint at x 970.
        Vector2 pos = new Vector2(150, NetworkScoreComponent.BackBufferSize.Y - 100);
        DrawingManager.DrawOnHudLayer(
            GetScreenManager().ButtonTexture,
            pos,
            null,
            Color.White * GetTransitionAlpha(),
            0.0f,
            Vector2.Zero,
            0.5f,
            SpriteEffects.None,
            0.0f,
            1);
        string text = "Select";
        // The label starts 10 pixels after the icon, whose drawn width is half its texture width
        // because of the 0.5 scale.
        pos.X += (GetScreenManager().ButtonTexture.Width * 0.5f + 10.0f);
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), text, pos, new Color(150, 189, 39) * GetTransitionAlpha(), 0.0f,
            Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f, 1);

        pos = new Vector2(970, NetworkScoreComponent.BackBufferSize.Y - 100);
        DrawingManager.DrawOnHudLayer(
            GetScreenManager().IconTexture,
            pos,
            null,
            Color.White * GetTransitionAlpha(),
            0.0f,
            Vector2.Zero,
            0.5f,
            SpriteEffects.None,
            0.0f,
            1);
        text = "Back";
        pos.X += (GetScreenManager().IconTexture.Width * 0.5f + 10.0f);
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), text, pos, new Color(150, 189, 39) * GetTransitionAlpha(), 0.0f,
            Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f, 1);

        base.Draw(deltaSeconds);
    }

    /// <summary>
    /// Runs on the thread started by LoadContent. The levels are added in a fixed order, so index 0
    /// is World0. The preview pictures and the three panel borders are loaded through the screen
    /// manager's content manager.
    /// </summary>
    private void DoLoadContent()
    {
        mLevelNames = new List<string>();
        mPicturesToLevels = new List<Texture2D>();
        mLevelIndices = new List<float>();

        mLevelNames.Add("Museo Internationale di Scienza Forensi di Roma");
        mPicturesToLevels.Add(GetScreenManager().GetContent().Load<Texture2D>("Worlds/World0"));
        mLevelIndices.Add(1);

        mLevelNames.Add("Fuzzy Town Hall");
        mPicturesToLevels.Add(GetScreenManager().GetContent().Load<Texture2D>("Worlds/World1"));
        mLevelIndices.Add(2);

        mLevelNames.Add("Um... Corner?");
        mPicturesToLevels.Add(GetScreenManager().GetContent().Load<Texture2D>("Worlds/World2"));
        mLevelIndices.Add(3);

        mPanelBackground = GetScreenManager().GetContent().Load<Texture2D>("UI/World_border2_ia_inv");
        mSelectedPanelBackground = GetScreenManager().GetContent().Load<Texture2D>("UI/World_border2_ia");
        mWrongPanelBackground = GetScreenManager().GetContent().Load<Texture2D>("UI/world_wrongpanel_ia");

        // Runs last, after every list and texture used by Draw and HandleInput has been set.
        base.LoadContent();
    }

}
