/*
 * Drives the main menu and the screens its five entries open through a GameDriver that feeds key
 * presses and steps frames, reading private fields by reflection to check selection indexes and
 * loaded data. Open walks from the main menu down to a given entry and waits until the opened
 * screen is on top, loaded and fully transitioned on, so later key presses reach that screen and
 * not one still fading. Each test owns its driver in a using block, so every run starts from a
 * fresh game.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Avoider;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

public sealed class MenuTests
{
    private static T Open<T>(GameDriver driver, int entry) where T : GameScreen
    {
        driver.ToMainMenu();
        for (int i = 0; i < entry; i++)
        {
            driver.Press(Keys.Down);
        }
        driver.Press(Keys.Enter);
        // Top<T> is checked for null first because the screen is pushed before its content loads;
        // a transition position of 0 marks the end of its fade on.
        driver.RunUntil(() => driver.Top<T>() != null && driver.Top<T>().IsContentLoaded && driver.Top<T>().GetTransitionPosition() == 0f);
        return driver.Top<T>();
    }

    [Fact]
    public void MainMenuSelectionMovesAndStopsAtTheEnds()
    {
        using (GameDriver driver = new GameDriver())
        {
            driver.ToMainMenu();
            MainMenuScreen menu = driver.Top<MainMenuScreen>();

            // Up on the first entry stays at 0, and five Downs from 1 stop at 4, so the menu
            // clamps at both ends of entries 0 to 4 instead of wrapping.
            driver.Press(Keys.Up);
            Assert.Equal(0, GameDriver.Field<int>(menu, "selectedIndex"));
            driver.Press(Keys.Down);
            Assert.Equal(1, GameDriver.Field<int>(menu, "selectedIndex"));
            for (int i = 0; i < 5; i++)
            {
                driver.Press(Keys.Down);
            }
            Assert.Equal(4, GameDriver.Field<int>(menu, "selectedIndex"));
        }
    }

    [Fact]
    public void PlayReplacesTheMenuWithTheLevelSelect()
    {
        using (GameDriver driver = new GameDriver())
        {
            Open<LevelSelectScreen>(driver, 0);
            // A screen count of one shows the main menu was removed by the level select, not
            // merely covered by it.
            driver.RunUntil(() => driver.Screens.GetScreenCount() == 1);
        }
    }

    [Fact]
    public void OptionsShowsTheScoreGroupsAndBackCloses()
    {
        using (GameDriver driver = new GameDriver())
        {
            HighScoreScreen scores = Open<HighScoreScreen>(driver, 1);

            List<ScoreGroup> groups = GameDriver.Field<List<ScoreGroup>>(scores, "mLeaderBoardData");
            // With no records stored, the screen shows a single group whose only entry is a
            // placeholder name with an empty score text.
            Assert.Equal(StringTable.Get(-1914060821), Assert.Single(groups).GetTitle());
            Assert.Equal(StringTable.Get(-1914061037), groups[0][0].PlayerName);
            Assert.Equal(string.Empty, groups[0][0].GetScoreText());

            driver.Press(Keys.B);
            driver.RunUntil(() => driver.Top<MainMenuScreen>() != null);

            // The record is added with trial mode off, and the 0.2 second run lets the returned
            // menu settle before input.
            NetworkScoreComponent.IsTrialMode = false;
            NetworkScoreComponent.Instance.AddRecord(PlayerIndex.One, 321, "World_x", 1, 1, 5f);
            driver.Run(0.2f);
            // Up then Down lands on entry 1 whether the menu came back on 0 or on 1, since Up
            // clamps at 0.
            driver.Press(Keys.Up);
            driver.Press(Keys.Down);
            driver.Press(Keys.Enter);
            driver.RunUntil(() => driver.Top<HighScoreScreen>() != null && driver.Top<HighScoreScreen>().IsContentLoaded);

            groups = GameDriver.Field<List<ScoreGroup>>(driver.Top<HighScoreScreen>(), "mLeaderBoardData");
            // The single group now holds only the new record, shown as 321 with badge 1.
            Assert.Equal("321", Assert.Single(Assert.Single(groups)).GetScoreText());
            Assert.Equal("1", groups[0][0].Badge);
        }
    }

    [Fact]
    public void CreditsScrollAndBackCloses()
    {
        using (GameDriver driver = new GameDriver())
        {
            CreditsScreen credits = Open<CreditsScreen>(driver, 2);
            // _CreditPosition is static, so it is read through the type; one second of frames must
            // lower it by more than 50, which is the scroll.
            float start = GameDriver.Field<float>(typeof(CreditsScreen), "_CreditPosition");

            driver.Run(1f);
            Assert.True(GameDriver.Field<float>(typeof(CreditsScreen), "_CreditPosition") < start - 50f);

            driver.Press(Keys.Escape);
            driver.RunUntil(() => driver.Top<MainMenuScreen>() != null);
        }
    }

    [Fact]
    public void SettingsCycleTheBackgroundsAroundBothEnds()
    {
        using (GameDriver driver = new GameDriver())
        {
            LoadingScreen settings = Open<LoadingScreen>(driver, 3);

            // Left wraps to the last background, index 6, and Right from 6 wraps back to 0,
            // covering both ends of the cycle.
            driver.Press(Keys.Left);
            Assert.Equal(6, GameDriver.Field<int>(settings, "colorSelection"));
            driver.Press(Keys.Right);
            Assert.Equal(0, GameDriver.Field<int>(settings, "colorSelection"));

            driver.Press(Keys.Escape);
            driver.RunUntil(() => driver.Top<MainMenuScreen>() != null);
        }
    }

    [Fact]
    public void ExitAsksAndAcceptingQuits()
    {
        using (GameDriver driver = new GameDriver())
        {
            MessageBoxScreen confirm = Open<MessageBoxScreen>(driver, 4);

            // Enter accepts the confirmation: the game is asked to exit and the box starts its own
            // exit.
            driver.Press(Keys.Enter);

            Assert.True(driver.ExitRequested);
            Assert.True(confirm.IsExiting());
        }
    }

    [Fact]
    public void MessageBoxTakesConfirmOverBack()
    {
        using (GameDriver driver = new GameDriver())
        {
            driver.ToMainMenu();
            driver.Press(Keys.Escape);
            driver.RunUntil(() => driver.Top<MessageBoxScreen>() != null && driver.Top<MessageBoxScreen>().GetTransitionPosition() == 0f);

            // Both keys are down in the same single frame, so the exit request shows the confirm
            // is handled ahead of back.
            driver.Hold(Keys.Escape, true);
            driver.Hold(Keys.Enter, true);
            driver.Frame(1f / 30f);

            Assert.True(driver.ExitRequested);
        }
    }
}
