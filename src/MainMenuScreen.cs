/*
 * The main menu, built on MenuScreen. LoadContent fills the entry list with five entries, and each
 * is wired to a handler that pushes another screen or, for Exit, a confirmation box. Play exits
 * this menu and replaces it with level selection, while the other entries stack their screens on
 * top of it. Backing out of the menu takes the same path as Exit. In trial mode a skip hint is
 * drawn, and holding X on any pad calls SkipAhead.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FloodedData;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using Avoider;
#endregion

public sealed class MainMenuScreen : MenuScreen
{
    public MainMenuScreen()
    {
        SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
    }

    /// <summary>
    /// Creates the menu entries.
    /// </summary>
    public override void LoadContent()
    {
        // Clearing first stops the entries from doubling if LoadContent runs again on the same
        // screen.
        GetEntries().Clear();

        MenuEntry entry = new MenuEntry("Play");
        entry.AddSelected(OnPlayChosen);
        GetEntries().Add(entry);

        entry = new MenuEntry("Options");
        entry.AddSelected(OnOptionsChosen);
        GetEntries().Add(entry);

        entry = new MenuEntry("Credits");
        entry.AddSelected(OnCreditsChosen);
        GetEntries().Add(entry);

        // The order of the Add calls sets the selection indices: 0 Play, 1 Options, 2 Credits, 3
        // this entry, 4 Exit.
        entry = new MenuEntry(StringTable.Get(-1914063454));
        entry.AddSelected(OnSettingsChosen);
        GetEntries().Add(entry);

        entry = new MenuEntry("Exit");
        entry.AddSelected(OnQuitChosen);
        GetEntries().Add(entry);


        base.LoadContent();
    }

    public override void UnloadContent()
    {
        base.UnloadContent();
    }

    public override void HandleInput(InputState input)
    {
        // This check runs before the base menu input, so a skip and normal navigation can both act
        // in the same frame.
        if (NetworkScoreComponent.IsTrialMode && input.IsButtonHeldByAny(Buttons.X))
        {
            GetScreenManager().SkipAhead();
        }

        base.HandleInput(input);
    }

    /// <summary>
    /// Event handler for when the Play Game menu entry is selected.
    /// </summary>
    protected void OnPlayChosen(object sender, PlayerEventArgs e)
    {
        // This menu leaves the stack, and LevelSelectScreen creates a new one when B is pressed.
        ExitScreen();

        GetScreenManager().AddScreen(new LevelSelectScreen());
    }

    protected void OnOptionsChosen(object sender, PlayerEventArgs e)
    {
        GetScreenManager().AddScreen(new HighScoreScreen());
    }

    protected void OnCreditsChosen(object sender, PlayerEventArgs e)
    {
        GetScreenManager().AddScreen(new CreditsScreen());
    }

    protected void OnSettingsChosen(object sender, PlayerEventArgs e)
    {
        GetScreenManager().AddScreen(new LoadingScreen());
    }

    protected void OnQuitChosen(object sender, PlayerEventArgs e)
    {
        // The box is bound to the player who chose Exit, and only its accepted event leads to
        // OnQuitConfirmed.
        MessageBoxScreen confirm = new MessageBoxScreen(string.Empty, StringTable.Get(-1914063423), (int)e.GetPlayer(), true);
        confirm.AddAccepted(OnQuitConfirmed);
        GetScreenManager().AddScreen(confirm);
    }

    protected void OnQuitConfirmed(object sender, PlayerEventArgs e)
    {
        // Guards against acting twice when a confirmation arrives while the menu is already
        // exiting.
        if (!IsExiting())
        {
            GetScreenManager().GetGame().Exit();
            ExitScreen();
        }
    }

    public override void Draw(float deltaSeconds)
    {
        if (NetworkScoreComponent.IsTrialMode)
        {
            // The trial hint sits at x 800, 100 pixels above the bottom edge, with its label 10
            // pixels past the half-scale icon.
            Vector2 pos = new Vector2(800, NetworkScoreComponent.BackBufferSize.Y - 100);
            DrawingManager.DrawOnHudLayer(
                GetScreenManager().ButtonXTexture,
                pos,
                null,
                Color.White * GetTransitionAlpha(),
                0.0f,
                Vector2.Zero,
                0.5f,
                SpriteEffects.None,
                0.0f,
                1);
            string text = "Skip Level";
            pos.X += (GetScreenManager().ButtonXTexture.Width * 0.5f + 10.0f);
            DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), text, pos,
                new Color(150, 189, 39) * GetTransitionAlpha(), 0.0f,
                Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f, 1);
        }

        base.Draw(deltaSeconds);
    }


    protected override void OnCancel()
    {
        // No entry raised this event, so the active player index stands in as the sender's player.
        OnQuitChosen(null, new PlayerEventArgs(NetworkScoreComponent.ActivePlayerIndex));
    }
}
