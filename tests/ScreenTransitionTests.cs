/*
 * Checks GameScreen's transition states by calling Update by hand with chosen elapsed times, then
 * checks that exiting screens leave the ScreenManager once their fade ends. Loaded sets the on and
 * off durations before LoadContent, on a subclass with no behaviour of its own.
 */
using System;
using Xunit;

public sealed class ScreenTransitionTests
{
    private sealed class PlainScreen : GameScreen
    {
    }

    private static PlainScreen Loaded(double onSeconds, double offSeconds)
    {
        PlainScreen screen = new PlainScreen();
        screen.SetTransitionOnTime(TimeSpan.FromSeconds(onSeconds));
        screen.SetTransitionOffTime(TimeSpan.FromSeconds(offSeconds));
        screen.LoadContent();
        return screen;
    }

    [Fact]
    public void ZeroDurationIsOnAfterOneUpdate()
    {
        PlainScreen screen = Loaded(0, 0);

        // The third argument is false here; the covering test passes true to mark the screen as
        // covered.
        screen.Update(0.016f, false, false);

        Assert.Equal(ScreenState.Active, screen.GetScreenState());
        Assert.Equal(1.0f, screen.GetTransitionAlpha());
    }

    [Fact]
    public void TransitionOnTakesItsDuration()
    {
        PlainScreen screen = Loaded(0.5, 0);

        // Position runs from 1 toward 0 while coming on: 0.25 of a 0.5 second fade leaves 0.5, and
        // another 0.3 passes the end, so the screen is Active at 0.
        screen.Update(0.25f, false, false);
        Assert.Equal(ScreenState.TransitionOn, screen.GetScreenState());
        Assert.Equal(0.5f, screen.GetTransitionPosition(), 3);
        Assert.False(screen.IsCovered());

        screen.Update(0.3f, false, false);
        Assert.Equal(ScreenState.Active, screen.GetScreenState());
        Assert.Equal(0.0f, screen.GetTransitionPosition());
    }

    [Fact]
    public void CoveredScreenGoesOffThenHidesAndComesBack()
    {
        PlainScreen screen = Loaded(0.5, 0.5);
        // 0.6 seconds completes the 0.5 second fade on before covering starts.
        screen.Update(0.6f, false, false);

        screen.Update(0.25f, false, true);
        Assert.Equal(ScreenState.TransitionOff, screen.GetScreenState());
        Assert.True(screen.IsCovered());
        // Covered for 0.55 seconds in all, past the 0.5 second off time, the screen is Hidden at
        // position 1; uncovered, it starts coming back on.
        screen.Update(0.3f, false, true);
        Assert.Equal(ScreenState.Hidden, screen.GetScreenState());
        Assert.Equal(1.0f, screen.GetTransitionPosition());

        screen.Update(0.1f, false, false);
        Assert.Equal(ScreenState.TransitionOn, screen.GetScreenState());
        Assert.False(screen.IsCovered());
    }

    [Fact]
    public void ExitingScreenIsRemovedOnceItsFadeEnds()
    {
        using (GameDriver driver = new GameDriver())
        {
            PlainScreen fading = Loaded(0, 0.5);
            PlainScreen instant = Loaded(0, 0);
            driver.Screens.AddScreen(fading);
            driver.Screens.AddScreen(instant);
            // One update makes the fading screen active, so ExitScreen starts a real fade off.
            fading.Update(0.016f, false, false);

            instant.ExitScreen();
            fading.ExitScreen();
            // With a zero off time the instant screen is gone at once; the fading one stays
            // through 0.25 seconds and, after 0.55, is removed with its content unloaded.
            Assert.DoesNotContain(instant, driver.Screens.GetScreens());

            fading.Update(0.25f, false, false);
            Assert.Contains(fading, driver.Screens.GetScreens());
            Assert.Equal(ScreenState.TransitionOff, fading.GetScreenState());

            fading.Update(0.3f, false, false);
            Assert.DoesNotContain(fading, driver.Screens.GetScreens());
            Assert.False(fading.IsContentLoaded);
        }
    }
}
