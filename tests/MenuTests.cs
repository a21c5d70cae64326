using System;
using System.Collections.Generic;
using System.Reflection;
using Avoider;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

public sealed class MenuTests
{
    private static object Field(object target, string name)
    {
        for (Type type = target as Type ?? target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
            if (field != null)
            {
                return field.GetValue(field.IsStatic ? null : target);
            }
        }

        throw new MissingFieldException(name);
    }

    private static T Open<T>(GameDriver driver, int entry) where T : GameScreen
    {
        driver.ToMainMenu();
        for (int i = 0; i < entry; i++)
        {
            driver.Press(Keys.Down);
        }
        driver.Press(Keys.Enter);
        driver.RunUntil(() => driver.Top<T>() != null && driver.Top<T>().IsContentLoaded && driver.Top<T>().GetTransitionPosition() == 0f);
        return driver.Top<T>();
    }

    private static bool ExitRequested(GameDriver driver)
    {
        return (bool)Field(driver.Game, "_shouldExit");
    }

    [Fact]
    public void MainMenuSelectionMovesAndStopsAtTheEnds()
    {
        using (GameDriver driver = new GameDriver())
        {
            driver.ToMainMenu();
            MainMenuScreen menu = driver.Top<MainMenuScreen>();

            driver.Press(Keys.Up);
            Assert.Equal(0, Field(menu, "selectedIndex"));
            driver.Press(Keys.Down);
            Assert.Equal(1, Field(menu, "selectedIndex"));
            for (int i = 0; i < 5; i++)
            {
                driver.Press(Keys.Down);
            }
            Assert.Equal(4, Field(menu, "selectedIndex"));
        }
    }

    [Fact]
    public void PlayReplacesTheMenuWithTheLevelSelect()
    {
        using (GameDriver driver = new GameDriver())
        {
            Open<LevelSelectScreen>(driver, 0);
            driver.RunUntil(() => driver.Screens.GetScreenCount() == 1);
        }
    }

    [Fact]
    public void OptionsShowsTheScoreGroupsAndBackCloses()
    {
        using (GameDriver driver = new GameDriver())
        {
            HighScoreScreen scores = Open<HighScoreScreen>(driver, 1);

            List<ScoreGroup> groups = (List<ScoreGroup>)Field(scores, "mLeaderBoardData");
            Assert.Equal(StringTable.Get(-1914060821), Assert.Single(groups).GetTitle());
            Assert.Equal(StringTable.Get(-1914061037), groups[0][0].PlayerName);
            Assert.Equal(string.Empty, groups[0][0].GetDisplayId());

            driver.Press(Keys.B);
            driver.RunUntil(() => driver.Top<MainMenuScreen>() != null);

            NetworkScoreComponent.IsTrialMode = false;
            NetworkScoreComponent.Instance.AddRecord(PlayerIndex.One, 321, "World_x", 1, 1, 5f);
            driver.Run(0.2f);
            driver.Press(Keys.Up);
            driver.Press(Keys.Down);
            driver.Press(Keys.Enter);
            driver.RunUntil(() => driver.Top<HighScoreScreen>() != null && driver.Top<HighScoreScreen>().IsContentLoaded);

            groups = (List<ScoreGroup>)Field(driver.Top<HighScoreScreen>(), "mLeaderBoardData");
            Assert.Equal("321", Assert.Single(Assert.Single(groups)).GetDisplayId());
            Assert.Equal("1", groups[0][0].Badge);
        }
    }

    [Fact]
    public void CreditsScrollAndBackCloses()
    {
        using (GameDriver driver = new GameDriver())
        {
            CreditsScreen credits = Open<CreditsScreen>(driver, 2);
            float start = (float)Field(typeof(CreditsScreen), "_CreditPosition");

            driver.Run(1f);
            Assert.True((float)Field(typeof(CreditsScreen), "_CreditPosition") < start - 50f);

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

            driver.Press(Keys.Left);
            Assert.Equal(6, Field(settings, "colorSelection"));
            driver.Press(Keys.Right);
            Assert.Equal(0, Field(settings, "colorSelection"));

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

            driver.Press(Keys.Enter);

            Assert.True(ExitRequested(driver));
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

            driver.Hold(Keys.Escape, true);
            driver.Hold(Keys.Enter, true);
            driver.Frame(1f / 30f);

            Assert.True(ExitRequested(driver));
        }
    }
}
