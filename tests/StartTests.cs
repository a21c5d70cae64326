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

            driver.RunUntil(() => driver.Screens.GetScreenCount() == 1 && driver.Top<TitleScreen>() != null, 10f);
        }
    }

    [Fact]
    public void EnterSkipsTheIntro()
    {
        using (GameDriver driver = new GameDriver())
        {
            driver.RunUntil(() => driver.Top<IntroScreen>().IsContentLoaded);
            driver.Press(Keys.Enter);

            driver.RunUntil(() => driver.Screens.GetScreenCount() == 1 && driver.Top<TitleScreen>() != null, 3f);
        }
    }
}
