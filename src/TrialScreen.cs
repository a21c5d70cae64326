/*
 * Shows the trial purchase prompt over the other screens. It loads its image on a background
 * thread and offers a Marketplace purchase to whichever signed-in player pressed A. B or Back
 * closes the prompt or quits the game, and Purchased or Cancelled is raised for listeners.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Drawing;
using Avoider;

public sealed class TrialScreen : GameScreen
{
    private Texture2D _texture;

    public event EventHandler<EventArgs> Cancelled;
    public event EventHandler<EventArgs> Purchased;

    public TrialScreen()
    {
        SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
    }

    public override void LoadContent()
    {
        // The texture loads on a new thread, and base.LoadContent runs on that thread only after
        // the texture is set; this method returns at once.
        new Thread(new ThreadStart(LoadContentAsync)).Start();
    }

    public override void UnloadContent()
    {
        _texture = null;
        base.UnloadContent();
    }

    public override void HandleInput(InputState input)
    {
        PlayerIndex player = NetworkScoreComponent.ActivePlayerIndex;

        // The pressing player is found by checking each signed-in gamer's index; the last match
        // wins, and ActivePlayerIndex is used when none matches.
        if (input.IsButtonPressed(Buttons.A) || input.IsKeyPressed(Keys.A))
        {
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                PlayerIndex index = Gamer.SignedInGamers[i].PlayerIndex;
                if (input.IsButtonPressed(Buttons.A, index) || input.IsKeyPressed(Keys.A, index))
                {
                    player = index;
                }
            }

            SignedInGamer gamer = Gamer.SignedInGamers[player];

            // A purchase needs a gamer signed in to Live with purchase privilege: Purchased fires
            // unless the screen is already exiting, the Marketplace opens, and this screen exits.
            if (gamer != null && gamer.IsSignedInToLive && gamer.Privileges.AllowPurchaseContent)
            {
                if (Purchased != null && !IsExiting())
                {
                    Purchased(this, EventArgs.Empty);
                }
                Guide.ShowMarketplace(player);
                ExitScreen();
                return;
            }

            // Otherwise a message box explains why, either no Live sign-in or no purchase
            // privilege, and the prompt stays open.
            if (gamer == null || !gamer.IsSignedInToLive)
            {
                MessageBoxScreen signInMessage = new MessageBoxScreen("Full Game", "Sign in to an online profile to buy the full game.");
                GetScreenManager().AddScreen(signInMessage);
                return;
            }

            MessageBoxScreen privilegeMessage = new MessageBoxScreen("Full Game", "This profile is not allowed to buy content.");
            GetScreenManager().AddScreen(privilegeMessage);
            return;
        }

        if (input.IsButtonPressed(Buttons.B) || input.IsButtonPressed(Buttons.Back))
        {
            // Once the trial session time is used up, B or Back quits the game instead of closing
            // the prompt.
            if (NetworkScoreComponent.SessionRefreshSeconds <= 0f)
            {
                GetScreenManager().GetGame().Exit();
                return;
            }

            if (Cancelled != null && !IsExiting())
            {
                Cancelled(this, EventArgs.Empty);
            }
            ExitScreen();
        }
    }

    public override void Update(float seconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(seconds, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void Draw(float seconds)
    {
        // Squaring the transition position eases the slide: position 0.5 gives 0.25, which moves
        // the image 5 pixels up from the back buffer centre.
        float transitionOffset = (float)Math.Pow(GetTransitionPosition(), 2);
        float offset = -transitionOffset * 20f;

        // While the background fades out, the HUD texture is drawn at the origin on layer 2. The
        // trial image is centred on its own texture centre on layer 1, and both fade with the
        // transition alpha.
        if (BackgroundScreen.IsFadingOut && GetScreenManager() != null && GetScreenManager().HudTexture != null)
        {
            DrawingManager.DrawOnHudLayer(GetScreenManager().HudTexture, Vector2.Zero, Color.White * GetTransitionAlpha(), 2);
        }

        DrawingManager.DrawOnHudLayer(_texture, new Vector2(NetworkScoreComponent.BackBufferSize.X * 0.5f, NetworkScoreComponent.BackBufferSize.Y * 0.5f + offset), null, Color.White * GetTransitionAlpha(), 0f, new Vector2(_texture.Width * 0.5f, _texture.Height * 0.5f), 1f, SpriteEffects.None, 0f, 1);
    }

    private void LoadContentAsync()
    {
        _texture = GetScreenManager().GetContent().Load<Texture2D>("trial");
        base.LoadContent();
    }
}
