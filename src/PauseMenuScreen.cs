/*
 * Shows a popup pause menu over a darkened background. It offers resume, an optional "EXIT BATTLE"
 * entry, and "EXIT", which asks for confirmation before returning to the main menu. "EXIT BATTLE"
 * is added only when this screen belongs to the active player and a handler was added to selected
 * before LoadContent ran. Choosing it raises selected with the controlling player and then closes
 * the menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedData;
using FloodedRenderEngine.Drawing;
using static FloodedRenderEngine.SceneManager;

sealed class PauseMenuScreen : MenuScreen
{
    #region Events

    /// <summary>
    /// Handlers raised when "EXIT BATTLE" is chosen.
    /// </summary>
    EventHandler<PlayerEventArgs> selected;

    /// <summary>
    /// Lock-free add: it builds the combined delegate and stores it only if the field still holds
    /// the value read. If another thread changed it meanwhile, the loop retries with the new value.
    /// </summary>
    public void AddSelected(EventHandler<PlayerEventArgs> eventHandler)
    {
        EventHandler<PlayerEventArgs> current = selected;
        EventHandler<PlayerEventArgs> handler;
        do
        {
            handler = current;
            EventHandler<PlayerEventArgs> newHandler = (EventHandler<PlayerEventArgs>)Delegate.Combine(handler, eventHandler);
            current = System.Threading.Interlocked.CompareExchange<EventHandler<PlayerEventArgs>>(ref selected, newHandler, handler);
        } while (current != handler);
    }

    /// <summary>
    /// Same retry loop as AddSelected, but with Delegate.Remove.
    /// </summary>
    public void RemoveSelected(EventHandler<PlayerEventArgs> eventHandler)
    {
        EventHandler<PlayerEventArgs> current = selected;
        EventHandler<PlayerEventArgs> handler;
        do
        {
            handler = current;
            EventHandler<PlayerEventArgs> newHandler = (EventHandler<PlayerEventArgs>)Delegate.Remove(handler, eventHandler);
            current = System.Threading.Interlocked.CompareExchange<EventHandler<PlayerEventArgs>>(ref selected, newHandler, handler);
        } while (current != handler);
    }

    #endregion

    public PauseMenuScreen()
    {
        darkensBackground = true;
        SetIsPopup(true);

        // -1 means no controlling player, so "EXIT BATTLE" is never offered.
        controllingPlayer = -1;
    }

    public PauseMenuScreen(PlayerIndex pl)
    {
        darkensBackground = true;
        SetIsPopup(true);

        controllingPlayer = (int)pl;
    }

    public override void LoadContent()
    {
        // Entries are rebuilt on every load, so the "EXIT BATTLE" check reflects the state at that
        // moment.
        GetEntries().Clear();

        MenuEntry resumeGameMenuEntry = new MenuEntry("RESUME");
        resumeGameMenuEntry.AddSelected(OnCloseSelected);
        GetEntries().Add(resumeGameMenuEntry);

        if (controllingPlayer >= 0 && controllingPlayer == (int)NetworkScoreComponent.ActivePlayerIndex && selected != null)
        {
            MenuEntry exitBattleMenuEntry = new MenuEntry("EXIT BATTLE");
            exitBattleMenuEntry.AddSelected(OnAcceptSelected);
            GetEntries().Add(exitBattleMenuEntry);
        }

        MenuEntry askExitGameMenuEntry = new MenuEntry("EXIT");
        askExitGameMenuEntry.AddSelected(OnQuitSelected);
        GetEntries().Add(askExitGameMenuEntry);

        base.LoadContent();
    }

    protected void OnCloseSelected(object sender, PlayerEventArgs e)
    {
        ExitScreen();
    }

    protected void OnAcceptSelected(object sender, PlayerEventArgs e)
    {
        // Raised with a null sender and the index of the controlling player.
        if (selected != null) selected.Invoke(null, new PlayerEventArgs((PlayerIndex)controllingPlayer));
        ExitScreen();
    }

    protected void OnQuitSelected(object sender, PlayerEventArgs e)
    {
        // The confirmation goes to the player who chose the entry.
        MessageBoxScreen ExitConfirm = new MessageBoxScreen(string.Empty, "RETURN TO MAIN MENU?", (int)e.GetPlayer(), true);
        ExitConfirm.AddAccepted(OnDialogAccepted);
        GetScreenManager().AddScreen(ExitConfirm);
    }

    protected void OnDialogAccepted(object sender, PlayerEventArgs e)
    {
        // Acts only while this screen is not covered. It then opens the main menu and closes the
        // pause menu.
        if (!IsCovered())
        {
            BackgroundScreen.IsFadingOut = false;
            GetScreenManager().AddScreen(new MainMenuScreen());
            ExitScreen();
        }
    }

    public override void UnloadContent()
    {
        base.UnloadContent();
    }

    /// <summary>
    /// Cancel acts the same as "RESUME".
    /// </summary>
    protected override void OnCancel()
    {
        ExitScreen();
    }
}
