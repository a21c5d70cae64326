/*
 * Runs the whole game through GameDriver for a given number of simulated seconds and checks how it
 * starts. The tests cover the registered components, the physics world, loaded content, and the
 * screen flow from the intro to the title, either by waiting or by pressing Enter. One test calls
 * the private UnloadContent and LoadContent of FeatureFlags by reflection on driver.Screens, then
 * checks that the main menu keeps running with a rebuilt tile material. Each test disposes its
 * driver through a using block.
 */
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;

public sealed class StartTests
{
    [Fact]
    public void PhysicsRunsFramesThroughItsComponents()
    {
        using (GameDriver driver = new GameDriver())
        {
            driver.Run(0.5f);

            // The score component must sit at index 1 of the game's component list and be the same
            // object as the static Instance.
            Assert.Same(NetworkScoreComponent.Instance, driver.Game.Components[1]);
            Assert.NotNull(Physics.World);
            Assert.True(FeatureFlags.ContentLoaded);
            Assert.IsType<IntroScreen>(driver.Top<GameScreen>());
        }
    }

    [Fact]
    public void IntroPlaysThroughToTheTitle()
    {
        using (GameDriver driver = new GameDriver())
        {
            driver.Run(8f);
            Assert.IsType<IntroScreen>(driver.Top<GameScreen>());

            // The test passes only once the intro has left the stack and the title is the only
            // screen, with 10 as the limit given to RunUntil.
            driver.RunUntil(() => driver.Screens.GetScreenCount() == 1 && driver.Top<TitleScreen>() != null, 10f);
        }
    }

    [Fact]
    public void ReloadedContentRebuildsTheTileMaterial()
    {
        using (GameDriver driver = new GameDriver())
        {
            driver.ToMainMenu();

            // As MonoGame does when the graphics device is recreated.
            typeof(FeatureFlags).GetMethod("UnloadContent", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(driver.Screens, null);
            typeof(FeatureFlags).GetMethod("LoadContent", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(driver.Screens, null);

            // After the reload the default material must hold a texture that is not disposed, and
            // the menu is then run until it has loaded and for a few more frames.
            Assert.False(NetworkScoreComponent.DefaultMaterial.Texture.IsDisposed);
            driver.RunUntil(() => driver.Top<MainMenuScreen>().IsContentLoaded);
            driver.Run(0.2f);
        }
    }

    [Fact]
    public void EnterSkipsTheIntro()
    {
        using (GameDriver driver = new GameDriver())
        {
            // Enter is pressed only after the intro has loaded its content, so the key reaches a
            // ready screen.
            driver.RunUntil(() => driver.Top<IntroScreen>().IsContentLoaded);
            driver.Press(Keys.Enter);

            driver.RunUntil(() => driver.Screens.GetScreenCount() == 1 && driver.Top<TitleScreen>() != null, 3f);
        }
    }
}
