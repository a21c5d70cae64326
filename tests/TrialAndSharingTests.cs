/*
 * Tests the trial prompts, sign-out and the sharing of high scores between NetworkScoreComponent
 * instances. The screen tests bring the game to the main menu through GameDriver and then feed it
 * keys. TrialTimeUsedUp lowers the static SessionRefreshSeconds to 0.5 and runs two seconds, after
 * which exactly one TrialScreen must be open. The sharing tests build components with no game,
 * give each one record, and update them side by side until each ranks both records. The last test
 * sends one entry and one malformed packet between a host and a guest session, and checks both the
 * round trip and the rejection.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

public sealed class TrialAndSharingTests
{
    /// <summary>
    /// Prompts that are already exiting are ignored, so a prompt that is closing does not count as
    /// open.
    /// </summary>
    private static int TrialScreens(GameDriver driver)
    {
        return driver.Screens.GetScreens().Count(screen => screen is TrialScreen && !screen.IsExiting());
    }

    private static TrialScreen TrialTimeUsedUp(GameDriver driver)
    {
        driver.ToMainMenu();
        NetworkScoreComponent.SessionRefreshSeconds = 0.5f;
        driver.Run(2f);
        Assert.Equal(1, TrialScreens(driver));
        // The helper waits until the prompt has loaded and its transition position is 0, so the
        // next key press lands on a settled prompt.
        driver.RunUntil(() => driver.Top<TrialScreen>().IsContentLoaded && driver.Top<TrialScreen>().GetTransitionPosition() == 0f);
        return driver.Top<TrialScreen>();
    }

    [Fact]
    public void TrialCountdownOpensOnePromptAndBuyingLeavesTheTrial()
    {
        using (GameDriver driver = new GameDriver())
        {
            TrialScreen prompt = TrialTimeUsedUp(driver);
            bool purchased = false;
            prompt.Purchased += (sender, args) => purchased = true;

            // A on the prompt must raise Purchased and close it, while the trial flags stay set
            // and no exit is requested.
            driver.Press(Keys.A);

            Assert.True(purchased);
            Assert.True(prompt.IsExiting());
            Assert.True(Guide.IsTrialMode);
            Assert.True(NetworkScoreComponent.IsTrialMode);
            Assert.False(driver.ExitRequested);
        }
    }

    [Fact]
    public void BackOnThePromptQuitsOnceTheTrialTimeIsUsedUp()
    {
        using (GameDriver driver = new GameDriver())
        {
            TrialTimeUsedUp(driver);

            // With the trial time used up, B on the prompt must request that the game exit.
            driver.Press(Keys.B);

            Assert.True(driver.ExitRequested);
        }
    }

    [Fact]
    public void HoldingXOnTheMainMenuOpensOnePrompt()
    {
        using (GameDriver driver = new GameDriver())
        {
            driver.ToMainMenu();

            // Holding X across many frames must still open only one prompt, not one per frame.
            driver.Hold(Keys.X, true);
            driver.Run(1f);
            driver.Hold(Keys.X, false);

            Assert.Equal(1, TrialScreens(driver));
        }
    }

    [Fact]
    public void SigningOutReturnsToTheTitle()
    {
        using (GameDriver driver = new GameDriver())
        {
            driver.ToMainMenu();

            // Signing out player one must clear the stack down to a single title screen.
            Gamer.SignedInGamers[PlayerIndex.One].SignOut();

            Assert.IsType<TitleScreen>(Assert.Single(driver.Screens.GetScreens()));
            Guide.ShowSignIn(1, false);
        }
    }

    /// <summary>
    /// Builds a component with no game and no storage device, adds one record for the given player
    /// and score, and runs one short update.
    /// </summary>
    private static NetworkScoreComponent Sharing(string player, long score)
    {
        NetworkScoreComponent component = new NetworkScoreComponent(null);
        component.SetStorageDevice(null, null);
        component.AddRecord(true, player, score, "World_x", 1, 2, 30f);
        // The dirty flag is shared, so each component ranks its own record before the next starts.
        component.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.01)));
        return component;
    }

    [Fact]
    public void TwoComponentsShareTheirEntriesBothWaysAndRankThem()
    {
        NetworkScoreComponent first = Sharing("Ann", 500);
        NetworkScoreComponent second = Sharing("Bob", 700);
        try
        {
            // The joiner ranks what it got when its session ends; the host when its session has
            // lived 300 s and is torn down.
            for (int frame = 0; frame < 320; frame++)
            {
                // Each frame advances both components by one second, so 320 frames cover the 300 s
                // host lifetime with time to spare.
                GameTime time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1));
                first.Update(time);
                second.Update(time);
            }

            foreach (NetworkScoreComponent component in new[] { first, second })
            {
                // Both components must list the same ranking with the higher score first, which
                // shows that each one received the other's record.
                ScoreGroup page = component.GetRecordPage(true, 10);
                Assert.Equal(new[] { "Bob", "Ann" }, page.ConvertAll(entry => entry.PlayerName));
            }
        }
        finally
        {
            first.Dispose();
            second.Dispose();
        }
    }

    [Fact]
    public void EntryCrossesASessionWithEveryRankedFieldAndABadPacketIsRejected()
    {
        NetworkSession host = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, 1, 31, 0, null, null, null));
        // The guest finds the host's player match and joins the first result, which gives one
        // local gamer on each side to send between.
        NetworkSession guest = NetworkSession.EndJoin(NetworkSession.BeginJoin(
            NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, 1, null, null, null)).First(), null, null));
        try
        {
            // Every field gets a value that is not the default, so a field left out of the binary
            // format would fail the checks below.
            ScoreEntry sent = new ScoreEntry();
            sent.PlayerName = "Cy";
            sent.Score = 1234;
            sent.Timestamp = new DateTime(2011, 5, 6, 7, 8, 9);
            sent.Details = "World_y";
            sent.Stage = 2;
            sent.Lives = 3;
            sent.Duration = 987654321;
            sent.TableIndex = 0;
            sent.IsVerified = true;
            sent.IsLocal = true;

            PacketWriter writer = new PacketWriter();
            Assert.True(sent.WriteBinaryHighscoreEntry(writer));
            host.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, guest.LocalGamers[0]);
            // The second packet carries only a string and a long, a shape that
            // ReadBinaryHighscoreEntry must reject.
            writer.Write("Cy");
            writer.Write(5L);
            host.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, guest.LocalGamers[0]);

            PacketReader reader = new PacketReader();
            NetworkGamer sender;
            guest.LocalGamers[0].ReceiveData(reader, out sender);
            ScoreEntry received = new ScoreEntry();
            Assert.True(received.ReadBinaryHighscoreEntry(reader));
            // CompareTo covers the ranked fields, and the array below checks the remaining fields
            // one by one.
            Assert.Equal(0, received.CompareTo(sent));
            Assert.Equal(new object[] { "World_y", 2, 3, 987654321L, 0, true, true },
                new object[] { received.Details, received.Stage, received.Lives, received.Duration, received.TableIndex, received.IsVerified, received.IsLocal });

            guest.LocalGamers[0].ReceiveData(reader, out sender);
            Assert.False(new ScoreEntry().ReadBinaryHighscoreEntry(reader));
        }
        finally
        {
            guest.Dispose();
            host.Dispose();
        }
    }
}
