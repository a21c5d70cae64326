/*
 * Exercises how NetworkScoreComponent saves settings and score records through StorageDevice and
 * StorageContainer, against a new temporary folder for each test. The constructor points the
 * AVOIDER_STORAGE environment variable at that folder, and Dispose clears it and resets the static
 * selector switch, so tests share neither files nor a cancelled selector. Fresh builds a
 * component, gives it a device from a selector call completed at once, and runs Pass so it reads
 * what is on disk. Tests then plant files, add records, or run the whole game through GameDriver,
 * and check the files and what the next start reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

public sealed class SavingTests : IDisposable
{
    /// <summary>
    /// xUnit builds one instance per test, and the N-format Guid gives each instance its own folder
    /// name.
    /// </summary>
    private readonly string mFolder = Path.Combine(Path.GetTempPath(), "avoider-save-" + Guid.NewGuid().ToString("N"));

    public SavingTests()
    {
        Environment.SetEnvironmentVariable("AVOIDER_STORAGE", mFolder);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("AVOIDER_STORAGE", null);
        StorageDevice.SelectorCancels = false;
    }

    private string SaveFile(string name)
    {
        // Saves land in a subfolder named by ContainerTitle, so paths for reading or planting
        // files are built the same way.
        return Path.Combine(mFolder, NetworkScoreComponent.ContainerTitle, name);
    }

    /// <summary>
    /// A component given the device as the title screen gives it, after one storage pass.
    /// </summary>
    private static NetworkScoreComponent Fresh()
    {
        NetworkScoreComponent component = new NetworkScoreComponent(null);
        // EndShowSelector is called straight on BeginShowSelector's result, so the device exists
        // before SetStorageDevice.
        component.SetStorageDevice(null, StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(null, null)));
        Pass(component);
        return component;
    }

    private static void Pass(NetworkScoreComponent component)
    {
        // Three updates of 0.01 seconds each make up one storage pass in these tests, letting the
        // component read or write its files.
        for (int i = 0; i < 3; i++)
        {
            component.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.01)));
        }
    }

    /// <summary>
    /// Builds one highscores line with the same GetEntryString the component uses, so planted input
    /// matches real saves; the minute keeps timestamps apart.
    /// </summary>
    private static string Line(string name, long score, int minute, bool verified, bool local)
    {
        ScoreEntry entry = new ScoreEntry();
        entry.PlayerName = name;
        entry.Score = score;
        entry.Timestamp = new DateTime(2010, 1, 1, 12, minute, 0);
        entry.Details = "World_x";
        entry.IsVerified = verified;
        entry.IsLocal = local;
        return entry.GetEntryString();
    }

    [Fact]
    public void SettingsAreWrittenAsWholePercentagesAndReadBack()
    {
        Fresh();
        // 0.555 is written as 55, cut down rather than rounded, and reads back as 0.55; 0.8
        // survives whole.
        NetworkScoreComponent.MusicVolume = 0.555f;
        NetworkScoreComponent.EffectsVolume = 0.8f;
        NetworkScoreComponent.Instance.SaveSettings(null);
        Assert.Contains("<masterVolume>55</masterVolume>", File.ReadAllText(SaveFile("config.xml")));

        Fresh();
        Assert.True(NetworkScoreComponent.HasSettingsFile);
        Assert.Equal(0.55f, NetworkScoreComponent.MusicVolume, 3);
        Assert.Equal(0.8f, NetworkScoreComponent.EffectsVolume, 3);
    }

    [Fact]
    public void MalformedSettingsAreIgnored()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile("config.xml")));
        // The file exists but cannot be read as settings, so it counts as present while the
        // defaults 0.5 and 1.0 stay.
        File.WriteAllText(SaveFile("config.xml"), "<highscore><worldCode>not a number");

        Fresh();

        Assert.True(NetworkScoreComponent.HasSettingsFile);
        Assert.Equal(0.5f, NetworkScoreComponent.MusicVolume);
        Assert.Equal(1.0f, NetworkScoreComponent.EffectsVolume);
    }

    [Fact]
    public void RecordsSavedByEachStoragePassAreRankedByTheNextComponent()
    {
        NetworkScoreComponent first = Fresh();
        // A Pass after each record lets it reach both files before the next one is added.
        first.AddRecord("Ann", 500, "World_x", 1, 3, 12f);
        Pass(first);
        first.AddRecord("Bea", 700, "World_y", 1, 4, 20f);
        Pass(first);
        Assert.True(File.Exists(SaveFile("highscores.xml")));
        Assert.True(File.Exists(SaveFile("globalScores.xml")));

        // A new component reading the same folder ranks Bea's 700 above Ann's 500; Ann keeps her
        // details, a 12 second duration stored as ticks, and rank 2.
        ScoreGroup page = Fresh().GetRecordPage(true, 10);

        Assert.Equal(new[] { "Bea", "Ann" }, page.ConvertAll(e => e.PlayerName));
        Assert.Equal(500, page[1].Score);
        Assert.Equal("World_x", page[1].Details);
        Assert.Equal(TimeSpan.FromSeconds(12).Ticks, page[1].Duration);
        Assert.Equal("2", page[1].Rank);
    }

    [Fact]
    public void MergeKeepsVerifiedDuplicatesBestLocalAndCaps()
    {
        List<string> lines = new List<string>();
        lines.Add(Line("Dup", 400, 1, false, false));
        lines.Add(Line("Dup", 400, 1, true, false));
        lines.Add(Line("Bob", 300, 2, true, true));
        lines.Add(Line("Bob", 100, 3, true, true));
        // The file gets 4 + 15 + 19 * 11 = 228 lines, more than the 200 the merge keeps.
        for (int i = 0; i < 15; i++)
        {
            lines.Add(Line("Cy", 1000 + i, i, true, false));
        }
        for (int p = 0; p < 19; p++)
        {
            for (int i = 0; i < 11; i++)
            {
                lines.Add(Line("P" + p, 20 + i, i, true, false));
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile("highscores.xml")));
        File.WriteAllLines(SaveFile("highscores.xml"), lines);

        NetworkScoreComponent component = Fresh();

        ScoreEntry[] dup = new ScoreEntry[20];
        ScoreEntry[] all = new ScoreEntry[400];
        // The array has room for 400, so the 200 comes from the copy itself; unused slots stay
        // null and are filtered out.
        component.CopyRecords(all);
        List<ScoreEntry> ranked = new List<ScoreEntry>(all).FindAll(e => e != null);
        Assert.Equal(200, ranked.Count);

        ScoreEntry[] bob = ranked.FindAll(e => e.PlayerName == "Bob").ToArray();
        Assert.Equal(2, bob.Length);
        // Bob's two lines give two entries, the first flagged local and the second not.
        Assert.True(bob[0].IsLocal);
        Assert.False(bob[1].IsLocal);

        ScoreEntry[] dups = ranked.FindAll(e => e.PlayerName == "Dup").ToArray();
        // The two Dup lines differ only in verification and collapse to the single verified one.
        Assert.Single(dups);
        Assert.True(dups[0].IsVerified);

        // Of fifteen Cy scores only the top eleven remain, 1014 down to 1004.
        Assert.Equal(11, ranked.FindAll(e => e.PlayerName == "Cy").Count);
        Assert.Equal(1004, ranked.FindLast(e => e.PlayerName == "Cy").Score);
    }

    [Fact]
    public void WrapperOpensBlockingAndNonBlockingAndAppends()
    {
        Fresh();

        // A true flag opens at once; false stays Opening until CompleteOpen is called.
        StorageContainer blocking = new StorageContainer(string.Empty, true);
        Assert.Equal(StorageContainer.StorageState.Opened, blocking.State);

        StorageContainer waiting = new StorageContainer(string.Empty, false);
        Assert.Equal(StorageContainer.StorageState.Opening, waiting.State);
        waiting.CompleteOpen();
        Assert.Equal(StorageContainer.StorageState.Opened, waiting.State);

        for (int i = 0; i < 2; i++)
        {
            // Each AppendToFile adds to the file instead of replacing it, so both lines end up in
            // the container's folder.
            using (StreamWriter writer = new StreamWriter(waiting.AppendToFile("log.txt")))
            {
                writer.WriteLine("line " + i);
            }
        }
        Assert.Equal(new[] { "line 0", "line 1" }, File.ReadAllLines(SaveFile("log.txt")));
        waiting.DisposeContainer();
        blocking.DisposeContainer();
    }

    [Fact]
    public void TitleHandsTheDeviceOnAndQuittingSavesWhatTheNextStartReads()
    {
        // The driver is given the test folder so the whole game saves into it.
        using (GameDriver driver = new GameDriver(mFolder))
        {
            driver.ToMainMenu();
            Assert.NotNull(NetworkScoreComponent.Instance.ActiveStorageDevice);
            // The audio engine is read from AudioManager's static instance to confirm the loaded
            // volumes reached its global variables.
            AudioEngine engine = GameDriver.Field<AudioEngine>(GameDriver.Field<AudioManager>(typeof(AudioManager), "s_Instance"), "mEngine");
            Assert.Equal(NetworkScoreComponent.MusicVolume, engine.GetGlobalVariable("MusicVolume"));
            Assert.Equal(NetworkScoreComponent.EffectsVolume, engine.GetGlobalVariable("EffectsVolume"));
            NetworkScoreComponent.Instance.AddRecord(PlayerIndex.One, 777, "World_Fuzzy", 1, 2, 30f);
            driver.Run(0.5f);

            driver.Press(Keys.Escape);
            driver.RunUntil(() => driver.Top<MessageBoxScreen>() != null && driver.Top<MessageBoxScreen>().IsContentLoaded);
            // The extra 0.6 seconds lets the box finish coming on before Enter accepts the exit.
            driver.Run(0.6f);
            driver.Press(Keys.Enter);
            driver.Exit();
        }

        // Quitting left both the settings and the global scores on disk.
        Assert.True(File.Exists(SaveFile("config.xml")));
        Assert.True(File.Exists(SaveFile("globalScores.xml")));

        using (GameDriver driver = new GameDriver(mFolder))
        {
            driver.ToMainMenu();
            driver.Run(0.5f);

            // A second game on the same folder reads the 777 record back, named Player1 for
            // PlayerIndex.One.
            ScoreGroup page = NetworkScoreComponent.Instance.GetRecordPage(true, 10);
            Assert.Equal(777, page[0].Score);
            Assert.Equal("Player1", page[0].PlayerName);
        }
    }

    [Fact]
    public void CancelledSelectorLeavesTheTitleWaiting()
    {
        using (GameDriver driver = new GameDriver(mFolder))
        {
            driver.RunUntil(() => driver.Top<IntroScreen>() != null && driver.Top<IntroScreen>().IsContentLoaded);
            driver.Press(Keys.Enter);
            driver.RunUntil(() => driver.Top<TitleScreen>() != null && driver.Top<TitleScreen>().IsContentLoaded);

            // With the selector cancelling, Enter on the title yields no device, and three seconds
            // later the title is still on top.
            StorageDevice.SelectorCancels = true;
            driver.Press(Keys.Enter);
            driver.Run(3f);
            Assert.Null(NetworkScoreComponent.Instance.ActiveStorageDevice);
            Assert.IsType<TitleScreen>(driver.Top<GameScreen>());

            // Once the selector succeeds, the same Enter moves on to the main menu with a device
            // set.
            StorageDevice.SelectorCancels = false;
            driver.Press(Keys.Enter);
            driver.RunUntil(() => driver.Top<MainMenuScreen>() != null);
            Assert.NotNull(NetworkScoreComponent.Instance.ActiveStorageDevice);
        }
    }
}
