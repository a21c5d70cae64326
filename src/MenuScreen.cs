/*
 * An abstract base for menus. It keeps an ordered list of MenuEntry objects and a selected index,
 * moves the selection with up and down, raises the selected entry's event on confirm, and calls
 * the derived OnCancel on back. Each frame the entries are updated and drawn top to bottom from a
 * fixed starting point, with a vertical slide that depends on the transition state. Derived
 * screens fill the list through GetEntries. The static texture methods forward to MenuEntry's
 * shared textures.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Avoider;

/// <summary>
/// Base screen for menus with a vertical list of entries.
/// </summary>
public abstract class MenuScreen : GameScreen
{
    protected int selectedIndex;
    protected bool darkensBackground;

    protected abstract void OnCancel();

    private List<MenuEntry> menuEntries = new List<MenuEntry>();
    /// <summary>
    /// Player allowed to drive the menu, or -1 for any player. The constructor sets it to the
    /// active player, so the first branch of HandleInput is taken unless a derived class resets it.
    /// </summary>
    protected int controllingPlayer = -1;

    protected MenuScreen()
    {
        SetTransitionOnTime(TimeSpan.FromSeconds(1.0));
        SetTransitionOffTime(TimeSpan.FromSeconds(1.0));

        controllingPlayer = (int)NetworkScoreComponent.ActivePlayerIndex;
        darkensBackground = false;
    }

    protected IList<MenuEntry> GetEntries()
    {
        return menuEntries;
    }

    protected void SetSelectedIndex(int index)
    {
        selectedIndex = index;
    }

    protected int GetSelectedIndex()
    {
        return selectedIndex;
    }

    public override void LoadContent()
    {
        base.LoadContent();
    }

    public override void UnloadContent()
    {
        base.UnloadContent();
    }

    public static void LoadTextures(ContentManager content)
    {
        MenuEntry.LoadTextures(content);
    }

    public static void UnloadTextures()
    {
        MenuEntry.UnloadTextures();
    }

    public override void HandleInput(InputState input)
    {
        if (controllingPlayer > -1)
        {
            PlayerIndex player = (PlayerIndex)controllingPlayer;

            if (input.UpPressed(player))
            {
                // Step, then undo at the edge, so the selection stops rather than wraps: up at 0
                // goes to -1 and then back to 0.
                selectedIndex--;
                if (selectedIndex < 0)
                    selectedIndex++;
                AudioManager.PlayCue(SoundCategory.SFX, StringTable.Get(-1914063789));
            }

            if (input.DownPressed(player))
            {
                selectedIndex++;
                // Also stops at the last entry. With five entries, down at 4 stays at 4; with an
                // empty list the index goes 0, 1, 0.
                if (selectedIndex >= menuEntries.Count)
                    selectedIndex--;
                AudioManager.PlayCue(SoundCategory.SFX, StringTable.Get(-1914063789));
            }

            // Only accept choices while the screen is not moving.
            if (GetTransitionPosition() > 0.9f || GetTransitionPosition() < 0.1f)
            {
                // For the controlling player, up and down work at any time, but confirm and back
                // only inside the outer tenth of the transition at either end.
                if (input.ConfirmPressed(player))
                {
                    AudioManager.PlayCue(SoundCategory.SFX, StringTable.Get(-1914063745));
                    // Returning here keeps confirm and back from both acting in one call.
                    OnSelectEntry(selectedIndex, player);
                    return;
                }

                if (input.BackPressed(player))
                {
                    AudioManager.PlayCue(SoundCategory.SFX, StringTable.Get(-1914063763));
                    OnCancel();
                    return;
                }
            }
        }
        else if (GetTransitionPosition() > 0.9f || GetTransitionPosition() < 0.1f)
        {
            // Any-player branch: nothing is accepted mid-transition, no sound cues play, and a
            // confirm is reported as coming from the active player.
            if (input.UpPressed())
            {
                selectedIndex--;
                if (selectedIndex < 0)
                    selectedIndex++;
            }

            if (input.DownPressed())
            {
                selectedIndex++;
                if (selectedIndex >= menuEntries.Count)
                    selectedIndex--;
            }

            if (input.ConfirmPressed())
            {
                OnSelectEntry(selectedIndex, NetworkScoreComponent.ActivePlayerIndex);
                return;
            }

            if (input.BackPressed())
            {
                OnCancel();
            }
        }
    }

    protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
    {
        // Only raises the entry's event when selectedIndex is inside the list. Otherwise the
        // index-only overload, empty here, is called.
        if (menuEntries.Count > selectedIndex)
        {
            menuEntries[selectedIndex].OnSelectEntry(playerIndex);
            return;
        }

        OnSelectEntry(selectedIndex);
    }

    protected virtual void OnSelectEntry(int entryIndex)
    {
    }

    public override void Update(float deltaSeconds, bool otherScreenHasFocus,
                                                     bool coveredByOtherScreen)
    {
        base.Update(deltaSeconds, otherScreenHasFocus, coveredByOtherScreen);

        for (int index = 0; index < menuEntries.Count; index++)
        {
            // An entry counts as selected only while this screen is active, so a covered menu
            // fades its highlight out.
            bool isSelected = IsActive() && index == selectedIndex;
            menuEntries[index].Update(this, isSelected, deltaSeconds);
        }
    }

    public override void Draw(float deltaSeconds)
    {
        // Entries start centred horizontally, 200 pixels from the top, and each one is placed 80
        // pixels below the last.
        Vector2 position = new Vector2(NetworkScoreComponent.BackBufferSize.X * 0.5f, 200f);

        if (darkensBackground)
        {
            // The overlay is darkest, at 0.6, when the transition position is 0, and fades to
            // nothing at 1.
            GetScreenManager().DrawFadeOverlay((1.0f - GetTransitionPosition()) * 0.6f, 2);
        }

        // Slide the entries into place while the screen transitions.
        float transitionOffset = (float)Math.Pow(GetTransitionPosition(), 2);
        // The slide is the transition position squared times 18 pixels, so a position of 0.5 gives
        // 4.5 pixels.
        float distanceScale = 0.6f;
        ScreenState state = GetScreenState();

        // Exiting screens shift down and screens leaving while still on the stack shift up.
        // Arriving screens shift down if covered and up otherwise.
        if ((state == ScreenState.TransitionOn || state == ScreenState.TransitionOff) && IsExiting())
        {
            position.Y += transitionOffset * (30.0f * distanceScale);
        }
        else if (state == ScreenState.TransitionOff && !IsExiting())
        {
            position.Y -= transitionOffset * (30.0f * distanceScale);
        }
        else if (state == ScreenState.TransitionOn && IsCovered())
        {
            position.Y += transitionOffset * (30.0f * distanceScale);
        }
        else if (state == ScreenState.TransitionOn)
        {
            position.Y -= transitionOffset * (30.0f * distanceScale);
        }

        for (int index = 0; index < menuEntries.Count; index++)
        {
            MenuEntry entry = menuEntries[index];
            bool isSelected = IsActive() && index == selectedIndex;
            entry.Draw(this, position, isSelected, deltaSeconds);
            position.Y += 80f;
        }
    }
}
