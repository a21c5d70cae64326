/*
 * Shows leaderboard groups side by side as cards of ten rows each. Below them are an exit prompt
 * and, under conditions, a challenge prompt. LoadContent starts StartLoading on a new thread and
 * returns at once. Draw and HandleInput only read mLeaderBoardData, the two textures and
 * mLeaderboardListedNumber. Everything fades with the transition alpha and slides up to 20 pixels
 * as the screen transitions off; both transitions take half a second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Threading;
using Avoider;

internal sealed partial class HighScoreScreen : GameScreen
{
    private List<ScoreGroup> mLeaderBoardData;
    private Texture2D mLeaderboardPanel;
    private Texture2D mEntryBackground;
    /// <summary>
    /// Stays -1 until set. The challenge prompt and the Y button need it above 0.
    /// </summary>
    private long mLeaderboardListedNumber = -1;

    public HighScoreScreen()
        : base()
    {
        mLeaderBoardData = new List<ScoreGroup>();
        mLeaderboardListedNumber = -1;

        SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
    }

    public override void LoadContent()
    {
        // Loading runs on its own thread, so LoadContent returns right after starting it.
        Thread loadLeaderboardThread = new Thread(new ThreadStart(StartLoading));
        loadLeaderboardThread.Start();
    }

    public override void UnloadContent()
    {
        mLeaderboardPanel = null;
        mEntryBackground = null;

        base.UnloadContent();
    }

    public override void HandleInput(InputState input)
    {
        base.HandleInput(input);

        // B or Back exits and skips the challenge check for this update.
        if (input.IsButtonPressed(Buttons.B, NetworkScoreComponent.ActivePlayerIndex) || input.IsButtonPressed(Buttons.Back, NetworkScoreComponent.ActivePlayerIndex))
        {
            ExitScreen();
            return;
        }

        if (GetScreenManager().CanCommunicate(NetworkScoreComponent.ActivePlayerIndex))
        {
            // These are the same conditions Draw checks before showing the challenge prompt, so Y
            // only acts while the prompt is visible. The first group's first entry must exist and
            // have a positive score.
            if (mLeaderboardListedNumber > 0 && mLeaderBoardData.Count > 0 && mLeaderBoardData[0].Count > 0 && mLeaderBoardData[0][0].Score > 0)
            {
                if (input.IsButtonPressed(Buttons.Y, NetworkScoreComponent.ActivePlayerIndex))
                {
                    // The message is the challenge key with the listed number appended; for
                    // example, 42 gives LEADERBOARD_WATCH_CHALLENGE42.
                    GetScreenManager().ShowComposeMessage(NetworkScoreComponent.ActivePlayerIndex, string.Format("LEADERBOARD_WATCH_CHALLENGE{0}", mLeaderboardListedNumber.ToString()));
                }
            }
        }
    }

    public override void Update(float dt, bool otherScreenHasFocus, bool isScreenCovered)
    {
        base.Update(dt, otherScreenHasFocus, isScreenCovered);
    }

    public override void Draw(float dt)
    {
        base.Draw(dt);

        // Squaring the transition position eases the slide. At 0.5 the offset is -0.25 * 20 = -5
        // pixels; fully off it is -20, and fully on 0.
        float transitionOffset = (float)Math.Pow(GetTransitionPosition(), 2);
        float offset = -transitionOffset * 20.0f;
        float fontScale = 0.6f;
        float textScale = fontScale * NetworkScoreComponent.ScaleFactor;
        // Cards start at x 100 and are 650 apart, so card 0 is at 100 and card 1 at 750.
        float cardSeperation = 650.0f;

        for (int i = 0; i < mLeaderBoardData.Count; ++i)
        {
            Color color = new Color(150, 189, 39);
            float opacity = GetTransitionAlpha();

            Vector2 startPosition = new Vector2(100.0f + cardSeperation * i, 80 + offset);

            // Groups that are not local get a panel icon before the title, and the title shifts
            // right by the panel's scaled width plus 5.
            if (!mLeaderBoardData[i].IsLocal())
            {
                DrawingManager.DrawOnHudLayer(mLeaderboardPanel, startPosition, null, Color.White * opacity, 0.0f, Vector2.Zero, NetworkScoreComponent.ScaleFactor, SpriteEffects.None, 0.0f, 1);
                startPosition.X += mLeaderboardPanel.Width * NetworkScoreComponent.ScaleFactor + 5;
            }
            DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), mLeaderBoardData[i].GetTitle(), startPosition, new Color(150, 189, 39) * opacity, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 0.0f, 1);

            // Each card always gets ten rows. Rows past the group's count draw only their
            // background strip.
            for (int j = 0; j < 10; ++j)
            {
                float startPositionXStore;

                color = new Color(150, 189, 39);
                opacity = GetTransitionAlpha();
                // Row j sits at y 115 + 50j; for example, row 3 is at 265 before the slide offset.
                startPosition = new Vector2(100.0f + cardSeperation * i, 115 + j * 50 + offset);
                startPositionXStore = startPosition.X;
                if (j < mLeaderBoardData[i].Count)
                {
                    ScoreEntry entry = mLeaderBoardData[i][j];

                    // The rank number and details show only for entries with score text.
                    if (entry.GetScoreText().Length > 0)
                    {
                        DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), (j + 1).ToString(), startPosition, color * opacity, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 0.0f, 1);
                    }

                    // Row layout for card 0 with no badge: rank at 100, name at 100 + 10 + 34 + 40
                    // = 184, score at 334, details at 434.
                    startPosition.X += 10;

                    // A badge shows only on local groups, outside trial mode, when it is
                    // non-empty. It uses the panel texture at half scale, 8 scaled pixels lower,
                    // as its icon.
                    if (mLeaderBoardData[i].IsLocal() && entry.Badge.Length > 0 && !NetworkScoreComponent.IsTrialMode)
                    {
                        startPosition.X += 15;
                        color = Color.White;
                        DrawingManager.DrawOnHudLayer(mLeaderboardPanel, startPosition + new Vector2(0, 8 * NetworkScoreComponent.ScaleFactor), null, color * opacity, 0.0f, Vector2.Zero, NetworkScoreComponent.ScaleFactor * 0.5f, SpriteEffects.None, 0.0f, 1);
                        startPosition.X += 19;
                        color = new Color(151, 158, 255);
                        DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), entry.Badge, startPosition, color * opacity, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 0.0f, 1);
                    }
                    else
                    {
                        // Rows without a badge skip the same 34 pixels, so names line up.
                        startPosition.X += 15 + 19;
                    }

                    startPosition.X += 40;

                    color = Color.White;
                    string name = entry.PlayerName;
                    // Names over 11 characters are cut to 11 plus an ellipsis, but only for
                    // entries with score text.
                    if (name.Length > 11 && entry.GetScoreText().Length > 0)
                    {
                        // For example, a 14-character name becomes its first 11 characters
                        // followed by three dots.
                        name = name.Substring(0, 11) + "...";
                    }

                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), name, startPosition, color * opacity, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 0.0f, 1);

                    startPosition.X += 150;
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), entry.GetScoreText(), startPosition, color * opacity, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 0.0f, 1);

                    startPosition.X += 100;
                    if (entry.GetScoreText().Length > 0)
                    {
                        DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), entry.Details, startPosition, color * opacity, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 0.0f, 1);
                    }
                }

                // The strip starts 100 pixels left of the card's x and 15 above the row.
                startPosition.X = startPositionXStore - 100.0f;

                startPosition.Y += -15.0f;

                // The first row gets no strip, and neither does the second card when its only
                // entry has no score text.
                if (j > 0)
                {
                    // Skipped for the second card when its only entry has empty score text.
                    if (i != 1 || mLeaderBoardData[i].Count != 1 || mLeaderBoardData[i][0].GetScoreText().Length != 0)
                    {
                        // Each strip is shifted left another 100 per card index, so card 1's
                        // strips start at 750 - 100 - 100 = 550. They draw at half the transition
                        // alpha.
                        DrawingManager.DrawOnHudLayer(mEntryBackground, startPosition - new Vector2(100 * i, 0), null, Color.White * GetTransitionAlpha() * 0.5f, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f, 1);
                    }
                }
            }

            // This sits inside the card loop at a fixed centre (640, 340), rotated a quarter turn
            // and scaled 0.75 by 1. It is drawn once per card at the same spot.
            DrawingManager.DrawOnHudLayer(mEntryBackground, new Vector2(640, 340), null, Color.White * GetTransitionAlpha() * 0.5f, MathHelper.PiOver2, new Vector2(mEntryBackground.Width * 0.5f, mEntryBackground.Height * 0.5f), new Vector2(0.75f, 1), SpriteEffects.None, 0.0f, 1);
        }

        // The exit icon is 100 pixels above the bottom, at half scale. Its label starts half the
        // icon's width plus 10 to the right.
        Vector2 position = new Vector2(150, NetworkScoreComponent.BackBufferSize.Y - 100);
        DrawingManager.DrawOnHudLayer(GetScreenManager().IconTexture, position, null, Color.White * GetTransitionAlpha(), 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f, 1);

        String text = "PRESS_TO_EXIT";

        position.X += (GetScreenManager().IconTexture.Width * 0.5f) + 10.0f;
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), text, position, new Color(150, 189, 39) * GetTransitionAlpha(), 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f, 1);

        if (GetScreenManager().CanCommunicate(NetworkScoreComponent.ActivePlayerIndex))
        {
            if (mLeaderboardListedNumber > 0 && mLeaderBoardData.Count > 0 && mLeaderBoardData[0].Count > 0 && mLeaderBoardData[0][0].Score > 0)
            {
                // The challenge prompt uses the same layout at x 800, with the cursor texture as
                // its icon.
                position = new Vector2(800, NetworkScoreComponent.BackBufferSize.Y - 100);
                DrawingManager.DrawOnHudLayer(GetScreenManager().CursorTexture, position, null, Color.White * GetTransitionAlpha(), 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f, 1);

                text = "LEADERBOARD_WATCH_CHALLENGE";
                position.X += (GetScreenManager().CursorTexture.Width * 0.5f) + 10.0f;
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), text, position, new Color(150, 189, 39) * GetTransitionAlpha(), 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f, 1);
            }
        }
    }
}
