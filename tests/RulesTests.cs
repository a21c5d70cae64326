/*
 * Checks two static calculations on NetworkScoreComponent: the displayed score stepping toward its
 * target, and the back buffer size kept at 16:9 from a minimum width.
 */
using Xunit;

public sealed class RulesTests
{
    [Fact]
    public void DisplayedTargetStepsTowardTheTargetByTheGap()
    {
        // Display state is static and carries over between tests; a target of 0 shows 0 on the
        // next call, as the last step proves, so this starts the sequence from zero.
        NetworkScoreComponent.SetTarget(0);

        // Each call moves one step sized by the gap and never past the target: 0 to 1000 toward
        // 20000, then 1100, 1102, 1103, and 1103 again once reached; downward 1103 to 1003, 953,
        // then 952.
        NetworkScoreComponent.SetTarget(20000);
        Assert.Equal("1000", NetworkScoreComponent.AnimateDisplayText());
        NetworkScoreComponent.SetTarget(2500);
        Assert.Equal("1100", NetworkScoreComponent.AnimateDisplayText());
        NetworkScoreComponent.SetTarget(1200);
        Assert.Equal("1102", NetworkScoreComponent.AnimateDisplayText());
        NetworkScoreComponent.SetTarget(1103);
        Assert.Equal("1103", NetworkScoreComponent.AnimateDisplayText());
        Assert.Equal("1103", NetworkScoreComponent.AnimateDisplayText());

        NetworkScoreComponent.SetTarget(800);
        Assert.Equal("1003", NetworkScoreComponent.AnimateDisplayText());
        NetworkScoreComponent.SetTarget(880);
        Assert.Equal("953", NetworkScoreComponent.AnimateDisplayText());
        NetworkScoreComponent.SetTarget(952);
        Assert.Equal("952", NetworkScoreComponent.AnimateDisplayText());

        NetworkScoreComponent.SetTarget(0);
        Assert.Equal("0", NetworkScoreComponent.AnimateDisplayText());
    }

    [Fact]
    public void ResolutionKeepsSixteenByNineFromAtLeast1280Wide()
    {
        try
        {
            // Height follows width at 16:9, so 1920 gives 1080 and a scale of 1920/1280 = 1.5; an
            // 800 wide request is raised to 1280 by 720.
            Assert.Equal(new Microsoft.Xna.Framework.Point(1920, 1080), NetworkScoreComponent.ApplyResolution(1920, 600));
            Assert.Equal(1.5f, NetworkScoreComponent.ScaleFactor);
            Assert.Equal(1.0f, NetworkScoreComponent.ScaleX);

            Assert.Equal(new Microsoft.Xna.Framework.Point(1280, 720), NetworkScoreComponent.ApplyResolution(800, 600));
            Assert.Equal(new Microsoft.Xna.Framework.Point(1280, 720), NetworkScoreComponent.BackBufferSize);
        }
        finally
        {
            // Resolution is static, so it is put back to 1280 by 720 for the other tests whatever
            // the asserts did.
            NetworkScoreComponent.ApplyResolution(1280, 720);
        }
    }
}
