/*
 * Keeps game-wide static settings (score, volume, screen scale, menu and load flags) along with
 * high-score tables. The tables are loaded from and saved to a storage container, and shared with
 * other players over network sessions. Nothing runs until SetStorageDevice has been called. After
 * that, Update does three jobs: it syncs settings and score files whenever a dirty flag is set, it
 * rebuilds the ranked list, and on a timer it finds, creates or joins a PlayerMatch session and
 * exchanges entries. Scores go from AddRecord or from received packets into globalScoreMap, keyed
 * by player name. RegenerateHighscoreLists merges them into the sorted entries list that the copy
 * and page methods read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using FloodedRenderEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

// A component to store high-scores.
public sealed class NetworkScoreComponent : GameComponent
{
    public static PlayerIndex ActivePlayerIndex = PlayerIndex.One;
    public static bool IsRunningSlowly = false;

    // The resolution that the game should be played at.
    public static Point ViewportSize;

    public static bool IsTrialMode;

    /// <summary>
    /// Starts at 1280x720; ApplyResolution replaces it with the clamped 16:9 size.
    /// </summary>
    public static Point BackBufferSize = new Point(1280, 720);

    /// <summary>
    /// The constructor sets this back to 240.
    /// </summary>
    public static float SessionRefreshSeconds = 240f;

    // The scale from the actual screen to the game resolution.
    public static float ScaleFactor = 1.0f;

    /// <summary>
    /// ApplyResolution computes both from the backbuffer width over 1920, so the two always hold
    /// the same value.
    /// </summary>
    public static float ScaleX;
    public static float ScaleY;

    public static bool IsInputLocked = false;
    public static bool IsMenuOpen = false;
    public static bool IsLevelLoaded = false;

    public static Material DefaultMaterial;

    public StorageDevice ActiveStorageDevice;
    public string SaveSubfolder;
    public string SaveDirectory;

    /// <summary>
    /// SetStorageDevice sets IsLoadPending to true. HasSettingsFile records whether the last
    /// LoadSettings call found config.xml.
    /// </summary>
    public static bool IsLoadPending;
    public static bool HasSettingsFile;

    // The current score.
    public static int Score = 0;
    /// <summary>
    /// SetScore keeps this in step with Score, and rebuilds it only when the value actually
    /// changes.
    /// </summary>
    public static string ScoreText = "0";

    public static float PlayTime = 0;

    /// <summary>
    /// SetVolume keeps volume rounded to one decimal; VolumeText is its display form.
    /// </summary>
    private static float volume = 1;
    public static string VolumeText = "1m";

    /// <summary>
    /// target is where the animated counter is heading; displayedTarget is the value shown now,
    /// which AnimateDisplayText moves toward target; displayedTargetText caches its string.
    /// </summary>
    private static int target = 0;
    private static int displayedTarget = 0;
    private static string displayedTargetText = "0";

    public static bool IsStorageReady = true;
    public static bool IsSyncEnabled = true;

    /// <summary>
    /// Read once from StringTable when the type is first used, the same way as BuildTag.
    /// </summary>
    public static string ContainerTitle = StringTable.Get(-1914061494);

    /// <summary>
    /// SaveSettings writes SettingsVersion into the worldCode element; LoadSettings puts the value
    /// it reads there into LoadedVersion.
    /// </summary>
    public static int SettingsVersion = 1001;
    public static int LoadedVersion = 1001;

    /// <summary>
    /// config.xml stores these as whole percentages. SetStorageDevice resets them to these same
    /// defaults before it reads the file.
    /// </summary>
    public static float MusicVolume = 0.5f;
    public static float EffectsVolume = 1.0f;

    // A flag indicating that a change to the highscores has happened and we need to save.
    public static bool ScoresDirty;

    /// <summary>
    /// While this is true, the next Update pass with an opened container reads the score files into
    /// globalScoreMap. It is cleared after that load, or at once when there is no storage device.
    /// </summary>
    public static bool isFullReloadPending = true;

    // Singleton instance.
    public static NetworkScoreComponent Instance;

    public static string BuildTag = StringTable.Get(-1914061500);

    /// <summary>
    /// dataHasChanged means the settings must be written; SaveAll sets it when it is asked not to
    /// save now. hasDeviceChanged means the settings must be re-read from a new device.
    /// </summary>
    private bool dataHasChanged;
    private bool hasDeviceChanged;

    /// <summary>
    /// highscoresLoaded is set once Update finishes a full reload. remoteEntriesReceived is set
    /// when a network entry arrives, and RegenerateHighscoreLists recomputes it from gamertags.
    /// </summary>
    private bool highscoresLoaded;
    private bool remoteEntriesReceived;

    /// <summary>
    /// Passed as the session properties to both BeginCreate and BeginFind.
    /// </summary>
    private NetworkSessionProperties findMatchProperties;

    /// <summary>
    /// unknownMessageReceived marks a packet type other than 0 or 1. joiningSession and
    /// creatingSession tell which End call sessionTask needs; with neither set, the pending task is
    /// a find. sessionRequiresShutdown asks Update to end the session once nothing is left to send.
    /// </summary>
    private bool unknownMessageReceived;
    private bool joiningSession;
    private bool creatingSession;
    private bool sessionRequiresShutdown;

    /// <summary>
    /// Seconds the current session has been open; past 300, Update flags the session for shutdown.
    /// </summary>
    private double sessionAge;

    /// <summary>
    /// Seconds left before the networking part of Update runs again. Starting at 1 makes the first
    /// search wait one second.
    /// </summary>
    private float delay = 1f;

    // The reading packet and the writing packet.
    private PacketReader packetReader = new PacketReader();
    private PacketWriter packetWriter = new PacketWriter();

    /// <summary>
    /// At most one asynchronous find, create or join is pending at a time, and this holds it.
    /// </summary>
    private IAsyncResult sessionTask;
    private NetworkSession localSession;

    /// <summary>
    /// For each remote gamer, the entries still to be sent. Update sends and removes one entry from
    /// the end of each list per pass. An empty list means a finish marker is due for that gamer.
    /// </summary>
    private Dictionary<NetworkGamer, List<ScoreEntry>> whoHasWhat =
        new Dictionary<NetworkGamer, List<ScoreEntry>>();

    // All the gamertags who are currently active.
    private Dictionary<string, bool> gamertags = new Dictionary<string, bool>();

    /// <summary>
    /// One dictionary per table, and only table 0 exists. Each maps a player name to every entry
    /// known for that player, whether added locally, loaded from file or received.
    /// </summary>
    private Dictionary<string, List<ScoreEntry>>[] globalScoreMap =
        new Dictionary<string, List<ScoreEntry>>[1];

    /// <summary>
    /// The merged, sorted and capped list for each table, built by RegenerateHighscoreLists. It
    /// feeds the copy and page methods and the highscores.xml file.
    /// </summary>
    private List<ScoreEntry>[] entries = new List<ScoreEntry>[1];

    /// <summary>
    /// While this is true, the file reads in Update and LoadHighscores are skipped.
    /// ResetRecordLists sets it; Update clears it after saving scores.
    /// </summary>
    private bool highscoreHasBeenRetrieved;
    /// <summary>
    /// Gates SaveAll and Update. SetStorageDevice sets it at the end; ResetRecords clears it.
    /// </summary>
    private bool storageDeviceSet;

    /// <summary>
    /// Held across Update calls while it is still opening; disposed and set back to null once the
    /// storage work is done.
    /// </summary>
    protected StorageContainer storage;

    /// <summary>
    /// Raised with the top merged entry after each rebuild that leaves the list non-empty.
    /// </summary>
    private event RecordChangedHandler recordChanged;

    /// <summary>
    /// Sets Instance, so the most recently built component is the one exposed. It reads trial mode
    /// from Guide and creates empty tables. The loop runs once because only table index 0 exists.
    /// </summary>
    public NetworkScoreComponent(Game game)
        : base(game)
    {
        Instance = this;
        storageDeviceSet = false;

        IsTrialMode = Guide.IsTrialMode;
        SessionRefreshSeconds = 240f;

        // Create default highscore tables.
        for (int i = 0; i < 1; ++i)
        {
            entries[i] = new List<ScoreEntry>();
            globalScoreMap[i] = new Dictionary<string, List<ScoreEntry>>();
            whoHasWhat = new Dictionary<NetworkGamer, List<ScoreEntry>>();
            gamertags = new Dictionary<string, bool>();
        }
    }

    public static int GetScore()
    {
        return Score;
    }

    /// <summary>
    /// ScoreText is only rebuilt when the value differs, so repeated calls with the same score
    /// allocate no strings.
    /// </summary>
    public static void SetScore(int value)
    {
        if (value != Score)
        {
            Score = value;
            ScoreText = Score.ToString();
        }
    }

    public static float GetVolume()
    {
        return volume;
    }

    /// <summary>
    /// decimal.Round uses midpoint-to-even by default. For example, 0.25 becomes 0.2 and 0.26
    /// becomes 0.3. The guard compares against the unrounded argument, so calling with 0.26 again
    /// rounds again. The text is a string-table prefix followed by the volume in a string-table
    /// format.
    /// </summary>
    public static void SetVolume(float value)
    {
        if (value != volume)
        {
            volume = (float) decimal.Round((decimal) value, 1);
            VolumeText = StringTable.Get(-1914061588) + volume.ToString(StringTable.Get(-1914061797));
        }
    }

    /// <summary>
    /// Only zero snaps the shown counter at once; any other value is reached step by step through
    /// AnimateDisplayText.
    /// </summary>
    public static void SetTarget(int value)
    {
        target = value;

        if (value == 0)
        {
            target = 0;
            displayedTarget = target;

            displayedTargetText = displayedTarget.ToString();
        }
    }

    public static int GetTarget()
    {
        return target;
    }

    /// <summary>
    /// Replaces the tables with empty ones and clears storageDeviceSet. Update and SaveAll then do
    /// nothing until SetStorageDevice runs again.
    /// </summary>
    public void ResetRecords()
    {
        storageDeviceSet = false;

        // Create default highscore tables.
        for (int i = 0; i < 1; ++i)
        {
            entries[i] = new List<ScoreEntry>();
            globalScoreMap[i] = new Dictionary<string, List<ScoreEntry>>();
            whoHasWhat = new Dictionary<NetworkGamer, List<ScoreEntry>>();
            gamertags = new Dictionary<string, bool>();
        }
    }

    // All of the IO code follows.
    public bool LoadSettings(StorageContainer saveSource)
    {
        return LoadSettings(saveSource, false);
    }

    /// <summary>
    /// With a null container, a temporary one is opened on SaveDirectory and disposed at the end; a
    /// container passed in is left open for the caller. A read failure is swallowed and keeps
    /// whatever values were read before it. The method returns true on every path that does not
    /// throw.
    /// </summary>
    public bool LoadSettings(StorageContainer saveSource, bool storageNotAvailabe)
    {
        bool disposeStorage = true;

        if (saveSource == null)
        {
            saveSource = new StorageContainer(SaveDirectory, true);
        }
        else
        {
            disposeStorage = false;
        }

        // The path is built from the container name, whereas the score files are built from
        // SaveDirectory.
        string configFile = Path.Combine(saveSource.ContainerName, "config.xml");

        if (saveSource.FileExists(configFile))
        {
            HasSettingsFile = true;

            try
            {
                using Stream data = saveSource.OpenFile(configFile, FileMode.Open);

                XmlReader xmlReader = XmlReader.Create(data);
                // The unnamed read accepts any root element; SaveSettings writes it as highscore.
                // The child elements must come in the order SaveSettings writes them.
                xmlReader.ReadStartElement();

                xmlReader.ReadStartElement("worldCode");

                LoadedVersion = xmlReader.ReadContentAsInt();

                xmlReader.ReadEndElement();
                xmlReader.ReadStartElement("masterVolume");

                // Percent to fraction: a stored 50 becomes 0.5. Note that masterVolume feeds
                // MusicVolume and musicVolume feeds EffectsVolume, the same mapping SaveSettings
                // writes.
                MusicVolume = xmlReader.ReadContentAsInt() * 0.01f;

                xmlReader.ReadEndElement();
                xmlReader.ReadStartElement("musicVolume");

                EffectsVolume = xmlReader.ReadContentAsInt() * 0.01f;

                xmlReader.ReadEndElement();
                xmlReader.ReadEndElement();
                xmlReader.Close();

                data.Close();
            }
            catch
            {
            }
        }
        else
        {
            HasSettingsFile = false;
        }

        if (disposeStorage)
        {
            saveSource.DisposeContainer();
        }

        return true;
    }

    // This method reads all of the saved tables in.
    private void LoadHighscores(StorageContainer saveSource)
    {
        string filename = string.Empty;

        // A single pass for table 0 reads globalScores.xml; the else branch is for higher table
        // indexes.
        for (int i = 0; i < 1; ++i)
        {
            if (i == 0)
            {
                filename = Path.Combine(SaveDirectory, "globalScores.xml");
            }
            else
            {
                filename = Path.Combine(SaveDirectory, "globalDataXP" + i + ".xml");
            }

            if (saveSource.FileExists(filename))
            {
                // After ResetRecordLists, the file is not read, so the cleared tables stay empty
                // until the next save.
                if (!highscoreHasBeenRetrieved)
                {
                    Stream data = saveSource.OpenFile(filename, FileMode.Open);

                    using (StreamReader reader = new StreamReader(data))
                    {
                        while (!reader.EndOfStream)
                        {
                            string line = reader.ReadLine();

                            // An empty line ends the block; SaveHighscores writes one after the
                            // last entry.
                            if (line == string.Empty)
                            {
                                break;
                            }

                            ScoreEntry entry = new ScoreEntry();

                            if (entry.ReadEntry(line))
                            {
                                // Entries from this file are marked verified. The same-format
                                // entries that Update reads from highscores.xml are not, so
                                // RegenerateHighscoreLists prefers these when two match.
                                entry.IsVerified = true;

                                // Entries are grouped by player name, and a player's list is
                                // created on first sight.
                                if (!globalScoreMap[i].ContainsKey(entry.PlayerName))
                                {
                                    globalScoreMap[i].Add(entry.PlayerName, new List<ScoreEntry>());
                                }

                                globalScoreMap[i][entry.PlayerName].Add(entry);
                            }
                        }
                    }

                    data.Close();
                }
            }
        }
    }

    public bool SaveSettings(StorageContainer saveSource)
    {
        return SaveSettings(saveSource, false);
    }

    /// <summary>
    /// Uses the same temporary-container rule as LoadSettings. config.xml is deleted and then
    /// written through AppendToFile, so the append starts on an empty file. The XML is encoded as
    /// UTF-16.
    /// </summary>
    public bool SaveSettings(StorageContainer saveSource, bool noMessages)
    {
        bool disposeStorage = true;

        if (saveSource == null)
        {
            saveSource = new StorageContainer(SaveDirectory, true);
        }
        else
        {
            disposeStorage = false;
        }

        string filename = Path.Combine(saveSource.ContainerName, "config.xml");

        if (saveSource.FileExists(filename))
        {
            saveSource.DeleteFile(filename);
        }

        Stream data = saveSource.AppendToFile(filename);

        XmlWriterSettings writerSettings = new XmlWriterSettings();
        writerSettings.Encoding = System.Text.Encoding.Unicode;
        XmlWriter xmlWriter = XmlWriter.Create(data, writerSettings);

        xmlWriter.WriteStartElement("highscore");

        xmlWriter.WriteStartElement("worldCode");
        xmlWriter.WriteValue(SettingsVersion);
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("masterVolume");
        // The cast truncates, so 0.559 is stored as 55 and reads back as 0.55.
        xmlWriter.WriteValue((int) (MusicVolume * 100));
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("musicVolume");
        xmlWriter.WriteValue((int) (EffectsVolume * 100));
        xmlWriter.WriteEndElement();

        xmlWriter.WriteEndElement();

        xmlWriter.Close();

        data.Close();

        if (disposeStorage)
        {
            saveSource.DisposeContainer();
        }

        return true;
    }

    /// <summary>
    /// When saveNow is true, writes settings and scores through a temporary container. Otherwise it
    /// only marks the settings for Update to write.
    /// </summary>
    public void RequestSave(bool saveNow)
    {
        SaveAll(null, saveNow, false);
    }

    /// <summary>
    /// Does nothing before SetStorageDevice. If saveNow is false, it only sets dataHasChanged.
    /// Otherwise it writes only while the device is connected: settings first, then scores,
    /// clearing their flags only after SaveSettings returns true. Exceptions are swallowed, so a
    /// failed write leaves the flags as they were.
    /// </summary>
    public void SaveAll(StorageContainer saveSource, bool saveNow, bool noMessages)
    {
        if (!storageDeviceSet)
        {
            return;
        }

        if (!saveNow)
        {
            dataHasChanged = true;

            return;
        }

        if (ActiveStorageDevice != null && ActiveStorageDevice.IsConnected)
        {
            try
            {
                if (SaveSettings(saveSource, noMessages))
                {
                    dataHasChanged = false;
                    SaveHighscores(saveSource);
                    ScoresDirty = false;
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Only the width is used. It is raised to at least 1280, and the height is width times 0.5625,
    /// which is 16:9. For example, 1920 gives 1920x1080, a ScaleFactor of 1.5 and a ScaleX of 1.0.
    /// A width of 1024 becomes 1280x720, with a ScaleFactor of 1.0 and a ScaleX of about 0.667.
    /// </summary>
    public static Point ApplyResolution(int screenWidthPixelWidth, int screenHeightPixelHeight)
    {
        Point resolution;

        float newReferenceDimesion = 1280f;

        screenWidthPixelWidth = Math.Max(screenWidthPixelWidth, 1280);

        resolution = new Point(screenWidthPixelWidth, (int) (screenWidthPixelWidth * 0.5625));

        BackBufferSize = new Point(screenWidthPixelWidth, (int) (screenWidthPixelWidth * 0.5625));

        ScaleFactor = BackBufferSize.X / newReferenceDimesion;
        ScaleX = BackBufferSize.X / 1920f;
        ScaleY = BackBufferSize.X / 1920f;

        ViewportSize = resolution;

        return resolution;
    }

    /// <summary>
    /// Each call moves displayedTarget one step toward target, with larger steps for larger gaps.
    /// Math.Min and Math.Max stop it from overshooting. For a rise from 0 to 250, it takes 15 steps
    /// of 10 to reach 150, then 50 steps of 2. For a fall from 500 to 0, it goes 400, 300, 200,
    /// 150, 100, then down by 2. The text is rebuilt only when the value moves.
    /// </summary>
    public static string AnimateDisplayText()
    {
        if (displayedTarget != GetTarget())
        {
            if (displayedTarget > GetTarget())
            {
                // Downward steps are 100 for a gap over 200, 50 for a gap over 100, and 2
                // otherwise.
                if (GetTarget() - displayedTarget < -200)
                {
                    displayedTarget = Math.Max(GetTarget(), displayedTarget - 100);
                }
                else if (GetTarget() - displayedTarget < -100)
                {
                    displayedTarget = Math.Max(GetTarget(), displayedTarget - 50);
                }
                else
                {
                    displayedTarget = Math.Max(GetTarget(), displayedTarget - 2);
                }
            }
            else
            {
                // Upward steps are 1000 for a gap over 10000, 100 for a gap over 1000, 10 for a
                // gap over 100, and 2 otherwise.
                if (GetTarget() - displayedTarget > 10000)
                {
                    displayedTarget = Math.Min(GetTarget(), displayedTarget + 1000);
                }
                else if (GetTarget() - displayedTarget > 1000)
                {
                    displayedTarget = Math.Min(GetTarget(), displayedTarget + 100);
                }
                else if (GetTarget() - displayedTarget > 100)
                {
                    displayedTarget = Math.Min(GetTarget(), displayedTarget + 10);
                }
                else
                {
                    displayedTarget = Math.Min(GetTarget(), displayedTarget + 2);
                }
            }


            displayedTargetText = displayedTarget.ToString();
        }

        return displayedTargetText;
    }

    /// <summary>
    /// Resolves the gamertag, which falls back to Player 1, and whether that pad is signed in to
    /// Live; the Live flag becomes the entry's IsLocal.
    /// </summary>
    public void AddRecord(PlayerIndex playerIndex, long score, string details, int stage, int lives,
        float duration)
    {
        string gamertag = GetGamertag(playerIndex);

        bool fromLive = IsSignedInToLive(playerIndex);

        AddRecord(fromLive, gamertag, score, details, stage, lives, duration);
    }

    /// <summary>
    /// A record added by name alone is treated as not from Live.
    /// </summary>
    public void AddRecord(string gamertag, long score, string details, int stage, int lives, float duration)
    {
        AddRecord(false, gamertag, score, details, stage, lives, duration);
    }

    /// <summary>
    /// Names that are empty or all whitespace are ignored. The entry goes only into globalScoreMap,
    /// so it shows up in CopyRecords or GetRecordPage only after ScoresDirty makes Update rebuild
    /// the merged list.
    /// </summary>
    public void AddRecord(bool fromLive, string gamertag, long score, string details, int stage, int lives,
        float duration)
    {
        int tableIndex = 0;

        if (gamertag.Trim().Length == 0)
        {
            return;
        }

        List<ScoreEntry> playerTable;

        if (!globalScoreMap[tableIndex].TryGetValue(gamertag, out playerTable))
        {
            playerTable = new List<ScoreEntry>();
            globalScoreMap[tableIndex].Add(gamertag, playerTable);
        }

        ScoreEntry entry = new ScoreEntry();
        entry.PlayerName = gamertag;
        entry.Details = details;
        // The network receive path reads TableIndex back to choose the table.
        entry.TableIndex = tableIndex;
        entry.Stage = stage;
        entry.Lives = lives;
        // Converts seconds to ticks; 1.5 seconds becomes 15,000,000 ticks.
        entry.Duration = TimeSpan.FromSeconds(duration).Ticks;
        entry.Score = score;
        entry.Timestamp = DateTime.Now;
        entry.IsVerified = true;
        entry.IsLocal = fromLive;

        playerTable.Add(entry);

        if (fromLive)
        {
            // This marks the first entry in the player's list, which is not the new entry whenever
            // the list already held entries.
            playerTable[0].IsLocal = true;
        }

        ScoresDirty = true;
    }

    /// <summary>
    /// Returns the first signed-in gamer on that pad, or the literal Player 1 when none is found.
    /// </summary>
    public static string GetGamertag(PlayerIndex playerIndex)
    {
        string gamertag = "Player 1";

        foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
        {
            if (signedInGamer.PlayerIndex == playerIndex)
            {
                gamertag = signedInGamer.Gamertag;

                break;
            }
        }

        return gamertag;
    }

    public static bool IsSignedIn(PlayerIndex playerIndex)
    {
        bool retValue = false;

        foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
        {
            if (signedInGamer.PlayerIndex == playerIndex)
            {
                retValue = true;

                break;
            }
        }

        return retValue;
    }

    /// <summary>
    /// Returns false when no gamer is signed in on that pad, as well as when that gamer is signed
    /// in only locally.
    /// </summary>
    public static bool IsSignedInToLive(PlayerIndex playerIndex)
    {
        bool retValue = false;

        foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
        {
            if (signedInGamer.PlayerIndex == playerIndex)
            {
                if (signedInGamer.IsSignedInToLive)
                {
                    retValue = true;
                }
                else
                {
                    retValue = false;
                }

                break;
            }
        }

        return retValue;
    }

    public bool HasLoadedRecords()
    {
        return highscoresLoaded;
    }

    public bool HasRemoteRecords()
    {
        return remoteEntriesReceived;
    }

    /// <summary>
    /// Copies the merged list in order and numbers ranks from 1. Slots past the end are nulled. For
    /// example, a 10-slot array with 3 entries fills slots 0 to 2 with ranks 1 to 3, leaves slots 3
    /// to 9 null, and returns 3.
    /// </summary>
    public int CopyRecords(ScoreEntry[] callerArray)
    {
        int tableIndex = 0;

        int size = Math.Min(callerArray.Length, entries[tableIndex].Count);

        for (int i = 0; i != callerArray.Length; ++i)
        {
            if (i < size)
            {
                callerArray[i] = entries[tableIndex][i];
                // Rank is set on the shared entry object itself, so it changes the stored entry
                // and not just a copy.
                callerArray[i].Rank = (i + 1).ToString();
            }
            else
            {
                callerArray[i] = null;
            }
        }

        return size;
    }

    // Retrieves all entries played on the current gamer's machine.
    public int CopyRecords(ScoreEntry[] callerArray, bool trueRanking)
    {
        int tableIndex = 0;

        // Only verified entries are copied, and the rank counts copied entries. The badge counts
        // IsLocal entries seen so far, including unverified ones. For local verified, remote
        // verified, local unverified, local verified, the result is ranks 1, 2, 3 with badges 1,
        // "-", 3. Slots past the last copied entry are left as they were.
        if (trueRanking)
        {
            int index = 0;
            int bestRankIndex = 0;
            for (int i = 0; i != entries[tableIndex].Count; ++i)
            {
                if (entries[tableIndex][i].IsVerified)
                {
                    callerArray[index] = entries[tableIndex][i];
                    callerArray[index].Rank = (index + 1).ToString();

                    if ((i < 200) && entries[tableIndex][i].IsLocal)
                    {
                        callerArray[index].Badge = (bestRankIndex + 1).ToString();
                    }
                    else
                    {
                        callerArray[index].Badge = "-";
                    }

                    ++index;
                }

                if (entries[tableIndex][i].IsLocal)
                {
                    ++bestRankIndex;
                }

                if (index >= callerArray.Length)
                {
                    return index;
                }
            }

            return index;
        }


        return CopyRecords(callerArray);
    }

    /// <summary>
    /// Fills a ScoreGroup and writes Rank and Badge onto the stored entries themselves. The
    /// true-ranking page works like CopyRecords with trueRanking, but uses an empty badge instead
    /// of "-". The other page lists only IsLocal entries, with the badge numbered by their position
    /// among them. Filling stops at numEntries.
    /// </summary>
    public ScoreGroup GetRecordPage(bool trueRanking, int numEntries)
    {
        ScoreGroup highscores = new ScoreGroup();

        int tableIndex = 0;

        if (trueRanking)
        {
            highscores.SetTitle("clientkey");
            highscores.SetLocal(true);

            int index = 0;
            int bestRankIndex = 0;

            for (int i = 0; i != entries[tableIndex].Count; ++i)
            {
                if (entries[tableIndex][i].IsVerified)
                {
                    entries[tableIndex][i].Rank = (index + 1).ToString();

                    if ((i < 200) && entries[tableIndex][i].IsLocal)
                    {
                        entries[tableIndex][i].Badge = (bestRankIndex + 1).ToString();
                    }
                    else
                    {
                        entries[tableIndex][i].Badge = string.Empty;
                    }

                    highscores.Add(entries[tableIndex][i]);
                    ++index;
                }

                if (entries[tableIndex][i].IsLocal)
                {
                    ++bestRankIndex;
                }

                if (index >= numEntries)
                {
                    return highscores;
                }
            }
        }
        else
        {
            highscores.SetTitle("daalkey");
            highscores.SetLocal(false);

            int index = 0;

            for (int i = 0; i != entries[tableIndex].Count; ++i)
            {
                if (entries[tableIndex][i].IsLocal)
                {
                    // The inner IsLocal test repeats the outer one, so only the 200 bound decides
                    // the badge here.
                    if ((i < 200) && entries[tableIndex][i].IsLocal)
                    {
                        entries[tableIndex][i].Badge = (index + 1).ToString();
                    }
                    else
                    {
                        entries[tableIndex][i].Badge = string.Empty;
                    }

                    highscores.Add(entries[tableIndex][i]);
                    ++index;
                }

                if (index >= numEntries)
                {
                    return highscores;
                }
            }
        }

        return highscores;
    }

    /// <summary>
    /// Reads the player's own list from globalScoreMap rather than the merged list, in stored
    /// order, and sets no ranks. An unknown player gives 0 and an array of nulls.
    /// </summary>
    public int CopyRecordsForPlayer(ScoreEntry[] callerArray, PlayerIndex playerIndex)
    {
        int tableIndex = 0;

        string gamertag = GetGamertag(playerIndex);

        List<ScoreEntry> playerTable;

        if (!globalScoreMap[tableIndex].TryGetValue(gamertag, out playerTable))
        {
            playerTable = new List<ScoreEntry>();
        }

        int size = Math.Min(callerArray.Length, playerTable.Count);

        for (int i = 0; i != callerArray.Length; ++i)
        {
            callerArray[i] = (i < size) ? playerTable[i] : null;
        }

        return size;
    }

    /// <summary>
    /// Returns the first component the predicate accepts, cast to GameComponent. It returns null
    /// when none match, or when the match is not a GameComponent.
    /// </summary>
    public static GameComponent FindComponent<T>(IEnumerable<T> components, ComponentMatcher<T> match)
        where T : class
    {
        foreach (T value in components)
        {
            if (match(value))
            {
                return value as GameComponent;
            }
        }

        return null;
    }

    /// <summary>
    /// Throws InvalidOperationException unless a GamerServicesComponent is already in
    /// Game.Components, so that component must be added first.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        GamerServicesComponent gamerServices =
            FindComponent<IGameComponent>(Game.Components, IsGamerServicesComponent) as GamerServicesComponent;

        if (gamerServices == null)
        {
            throw new InvalidOperationException("GamerServicesComponent must be installed before the Highscore");
        }
    }

    /// <summary>
    /// Clears every table and send queue, and resets the volumes and the counter display. It then
    /// points at the new device and reads config.xml through a temporary container before enabling
    /// Update and SaveAll. A null device skips the full reload, so Update just clears its flags.
    /// SaveDirectory and SaveSubfolder are reset to empty strings here.
    /// </summary>
    public void SetStorageDevice(ContentManager content, StorageDevice aStorageDevice)
    {
        gamertags.Clear();

        for (int i = 0; i < globalScoreMap.Length; ++i)
        {
            globalScoreMap[i].Clear();
        }


        for (int i = 0; i < entries.Length; ++i)
        {
            entries[i].Clear();
        }


        ScoresDirty = false;
        highscoresLoaded = false;
        remoteEntriesReceived = false;
        isFullReloadPending = true;
        IsStorageReady = false;

        ActiveStorageDevice = aStorageDevice;

        if (aStorageDevice == null)
        {
            isFullReloadPending = false;
        }
        else
        {
            hasDeviceChanged = true;
        }

        SaveDirectory = string.Empty;
        SaveSubfolder = string.Empty;

        whoHasWhat.Clear();

        IsStorageReady = true;
        ActiveStorageDevice = aStorageDevice;

        EffectsVolume = 1.0f;
        MusicVolume = 0.5f;

        displayedTarget = 0;


        displayedTargetText = "0";

        IsLoadPending = true;

        try
        {
            StorageContainer saveSource = new StorageContainer(SaveDirectory, true);

            // A successful load here clears hasDeviceChanged, so Update does not read the settings
            // a second time. The container is passed in, so LoadSettings leaves disposal to the
            // next line.
            if (LoadSettings(saveSource))
            {
                hasDeviceChanged = false;
            }

            saveSource.DisposeContainer();
        }
        catch (Exception)
        {
        }

        // This is set even if opening or loading threw, since the catch is empty.
        storageDeviceSet = true;
    }

    /// <summary>
    /// Predicate handed to FindComponent by Initialize.
    /// </summary>
    private static bool IsGamerServicesComponent(IGameComponent component)
    {
        return component is GamerServicesComponent;
    }

    /// <summary>
    /// Ends any pending session operation and drops the session before the base disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        ShutDown();

        base.Dispose(disposing);
    }

    /// <summary>
    /// Disabling the component tears down networking; Update also skips starting new searches while
    /// Enabled is false.
    /// </summary>
    protected override void OnEnabledChanged(object sender, EventArgs args)
    {
        base.OnEnabledChanged(sender, args);

        if (!Enabled)
        {
            ShutDown();
        }
    }


    /// <summary>
    /// Finishes a pending asynchronous call with the End method that matches its flags, disposing
    /// any session it produced, and ignores failures. It then disposes the active session.
    /// whoHasWhat, gamertags and delay are left as they are.
    /// </summary>
    private void ShutDown()
    {
        if (sessionTask != null)
        {
            try
            {
                if (creatingSession)
                {
                    NetworkSession.EndCreate(sessionTask).Dispose();
                }
                else if (joiningSession)
                {
                    NetworkSession.EndJoin(sessionTask).Dispose();
                }
                else
                {
                    NetworkSession.EndFind(sessionTask);
                }
            }
            catch (Exception)
            {
            }

            sessionTask = null;
            joiningSession = false;
            creatingSession = false;
        }


        if (localSession != null)
        {
            try
            {
                localSession.Dispose();
            }
            catch (Exception)
            {
            }


            localSession = null;
        }
    }


    /// <summary>
    /// Empties the tables and blocks file reads. ScoresDirty makes the next Update with a connected
    /// device rebuild the empty list and save it over both score files; that save then clears
    /// highscoreHasBeenRetrieved.
    /// </summary>
    public void ResetRecordLists()
    {
        highscoreHasBeenRetrieved = true;

        for (int i = 0; i < 1; ++i)
        {
            entries[i] = new List<ScoreEntry>();
            globalScoreMap[i] = new Dictionary<string, List<ScoreEntry>>();
        }

        ScoresDirty = true;
    }

    /// <summary>
    /// Removes entries older than expireTime from globalScoreMap. After each RemoveAt, j and size
    /// step back so the element that shifted into place is checked too. For old, new, old, both old
    /// entries go. The merged list is rebuilt later, by Update, because of ScoresDirty.
    /// </summary>
    public void RemoveExpiredRecords(DateTime expireTime)
    {
        bool expire = false;

        for (int i = 0; i != 1; i++)
        {
            foreach (KeyValuePair<string, List<ScoreEntry>> kvp in globalScoreMap[i])
            {
                for (int j = 0, size = kvp.Value.Count; j != size; ++j)
                {
                    ScoreEntry entry = kvp.Value[j];

                    if (entry.Timestamp < expireTime)
                    {
                        kvp.Value.RemoveAt(j);
                        --j;
                        --size;
                        expire = true;
                    }
                }
            }
        }

        if (expire)
        {
            ScoresDirty = true;
        }
    }

    /// <summary>
    /// Runs in three phases: storage sync when a flag is set, session find, create or join once
    /// delay runs out, and sending and receiving on an open session. It does nothing before
    /// SetStorageDevice.
    /// </summary>
    public override void Update(GameTime gameTime)
    {
        if (!storageDeviceSet)
        {
            return;
        }

        if (localSession != null)
        {
            sessionAge += gameTime.ElapsedGameTime.TotalSeconds;

            if (sessionAge > 300)
            {
                sessionRequiresShutdown = true;
            }
        }

        if (isFullReloadPending || ScoresDirty || dataHasChanged || hasDeviceChanged)
        {
            // A device that is no longer connected drops all pending work, so unsaved changes are
            // not written later. It rebuilds the merged list only when the scores were dirty.
            if (ActiveStorageDevice != null && !ActiveStorageDevice.IsConnected)
            {
                if (ScoresDirty)
                {
                    RegenerateHighscoreLists();
                }

                isFullReloadPending = false;
                hasDeviceChanged = false;
                ScoresDirty = false;
                dataHasChanged = false;
            }


            if (ActiveStorageDevice == null)
            {
                if (ScoresDirty)
                {
                    RegenerateHighscoreLists();
                }

                isFullReloadPending = false;
                hasDeviceChanged = false;
                ScoresDirty = false;
                dataHasChanged = false;
            }
            else if (ActiveStorageDevice.IsConnected)
            {
                try
                {
                    // The container is created lazily. If it is not open yet, CompleteOpen is
                    // called and the whole Update returns, networking included, so the work is
                    // retried next frame.
                    if (storage == null)
                    {
                        storage = new StorageContainer(SaveDirectory, false);
                    }

                    if (storage.State != StorageContainer.StorageState.Opened)
                    {
                        storage.CompleteOpen();
                        return;
                    }

                    try
                    {
                        if (hasDeviceChanged && LoadSettings(storage))
                        {
                            hasDeviceChanged = false;
                        }

                        // Settings are saved only after any pending device-change load, so fresh
                        // values are not overwritten by stale ones.
                        if (dataHasChanged && !hasDeviceChanged && SaveSettings(storage))
                        {
                            dataHasChanged = false;
                        }

                        if ((isFullReloadPending || ScoresDirty) && (SaveDirectory != null))
                        {
                            string filename;

                            // A full reload first reads highscores.xml, whose entries are not
                            // marked verified, then LoadHighscores adds the verified entries from
                            // globalScores.xml. Matching pairs with the same name, time and score
                            // collapse to the verified copy in RegenerateHighscoreLists.
                            if (isFullReloadPending)
                            {
                                for (int i = 0; i < 1; ++i)
                                {
                                    if (i == 0)
                                    {
                                        filename = Path.Combine(SaveDirectory, "highscores.xml");
                                    }
                                    else
                                    {
                                        filename = Path.Combine(SaveDirectory, "tableDataXP" + i + ".xml");
                                    }

                                    if (storage.FileExists(filename) && !highscoreHasBeenRetrieved)
                                    {
                                        Stream data = storage.OpenFile(filename, FileMode.Open);

                                        using (StreamReader reader = new StreamReader(data))
                                        {
                                            while (!reader.EndOfStream)
                                            {
                                                string line = reader.ReadLine();

                                                if (line == string.Empty)
                                                {
                                                    break;
                                                }

                                                ScoreEntry entry = new ScoreEntry();

                                                if (entry.ReadEntry(line))
                                                {
                                                    if (!globalScoreMap[i].ContainsKey(entry.PlayerName))
                                                    {
                                                        globalScoreMap[i].Add(entry.PlayerName,
                                                            new List<ScoreEntry>());
                                                    }

                                                    globalScoreMap[i][entry.PlayerName].Add(entry);
                                                }
                                            }
                                        }

                                        data.Close();
                                    }
                                }

                                LoadHighscores(storage);

                                isFullReloadPending = false;
                                highscoresLoaded = true;
                            }

                            RegenerateHighscoreLists();

                            // Saving resets highscoreHasBeenRetrieved, so a later full reload
                            // reads the files again after a ResetRecordLists.
                            if (ScoresDirty)
                            {
                                SaveHighscores(storage);
                                ScoresDirty = false;
                                highscoreHasBeenRetrieved = false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // The container is closed after each round of storage work; the next flagged
                    // pass opens a new one.
                    if (storage.State == StorageContainer.StorageState.Opened)
                    {
                        storage.DisposeContainer();
                        storage = null;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        base.Update(gameTime);

        // Networking is skipped until delay, counted down in elapsed seconds, reaches zero.
        if (delay > 0f)
        {
            delay -= (float) gameTime.ElapsedGameTime.TotalSeconds;
            return;
        }

        try
        {
            // The 15-second delay stays in place when no signed-in gamer may play online sessions.
            // For the first gamer who may, it creates a session once more than 9 hosts are
            // recorded, and otherwise searches. delay is set to 0 so completion is polled every
            // frame.
            if (Enabled && localSession == null && sessionTask == null)
            {
                delay = 15f;

                foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                {
                    if (!signedInGamer.Privileges.AllowOnlineSessions)
                    {
                        continue;
                    }

                    NetworkSessionType type = NetworkSessionType.PlayerMatch;

                    if (gamertags.Count > 9)
                    {
                        // One local gamer, up to 31 gamers, and no private slots.
                        sessionTask = NetworkSession.BeginCreate(type, 1, 31, 0,
                            findMatchProperties, null, null);

                        creatingSession = true;
                    }
                    else
                    {
                        sessionTask = NetworkSession.BeginFind(type, 1, findMatchProperties, null, null);
                    }

                    delay = 0f;

                    break;
                }
            }


            if (sessionTask != null && sessionTask.IsCompleted)
            {
                // The joined host is recorded in gamertags so later searches skip it, and all
                // merged entries are queued for it. Dictionary.Add throws if the host is already
                // recorded, which lands in the catch below.
                if (joiningSession)
                {
                    joiningSession = false;

                    localSession = NetworkSession.EndJoin(sessionTask);
                    sessionTask = null;
                    gamertags.Add(localSession.Host.Gamertag, true);

                    List<ScoreEntry> list = new List<ScoreEntry>();

                    for (int i = 0; i < 1; ++i)
                    {
                        list.AddRange(entries[i]);
                    }

                    whoHasWhat.Add(localSession.Host, list);
                    localSession.SessionEnded += OnSessionEnded;
                }
                else if (creatingSession)
                {
                    creatingSession = false;
                    localSession = NetworkSession.EndCreate(sessionTask);
                    sessionTask = null;

                    localSession.GamerJoined += OnGamerChanged;
                    localSession.GamerLeft += OnGamerLeaves;
                    localSession.SessionEnded += OnSessionEnded;
                }
                else
                {
                    delay = 15f;

                    AvailableNetworkSessionCollection sessions = NetworkSession.EndFind(sessionTask);
                    sessionTask = null;

                    foreach (AvailableNetworkSession aNetSession in sessions)
                    {
                        // Hosts already recorded in gamertags are skipped. Only the first new host
                        // is joined, since sessionTask holds one join; the next search finds the
                        // others.
                        if (!gamertags.ContainsKey(aNetSession.HostGamertag))
                        {
                            joiningSession = true;

                            sessionTask = NetworkSession.BeginJoin(aNetSession, null, null);

                            delay = 0f;

                            break;
                        }
                    }

                    // With no new host to join, a session is hosted only if there is at least one
                    // merged entry to share.
                    bool hasLocalPlayer = false;

                    for (int i = 0; i < 1; ++i)
                    {
                        if (entries[i].Count > 0)
                        {
                            hasLocalPlayer = true;
                        }
                    }

                    if (!joiningSession)
                    {
                        if (hasLocalPlayer)
                        {
                            NetworkSessionType type = NetworkSessionType.PlayerMatch;

                            sessionTask = NetworkSession.BeginCreate(type, 1, 31, 0,
                                findMatchProperties, null, null);

                            creatingSession = true;

                            delay = 0f;
                        }
                    }
                }
            }
        }
        catch
        {
            // Any failure while creating, finding or joining disposes and drops the session state
            // and backs off for 15 seconds.
            sessionTask = null;
            if (localSession != null) localSession.Dispose();
            localSession = null;
            delay = 15f;
        }

        // localSession.Update can raise SessionEnded, which sets localSession to null, so it is
        // checked again.
        if (localSession != null)
        {
            try
            {
                localSession.Update();

                if (localSession == null)
                {
                    return;
                }

                foreach (LocalNetworkGamer localGamer in localSession.LocalGamers)
                {
                    NetworkGamer sender = null;

                    while (localGamer.IsDataAvailable)
                    {
                        localGamer.ReceiveData(packetReader, out sender);

                        // The first byte gives the message type: 1 means one score entry follows,
                        // 0 means the sender has finished, and anything else is marked unknown. On
                        // any non-score message a client flags the session for shutdown, while the
                        // host keeps it open.
                        byte messageType = packetReader.ReadByte();

                        if (messageType != 1)
                        {
                            if (messageType != 0)
                            {
                                unknownMessageReceived = true;
                            }

                            sessionRequiresShutdown = !localSession.IsHost;
                        }
                        else
                        {
                            ScoreEntry entry = new ScoreEntry();

                            // TableIndex values outside the table array are rejected before the map is
                            // indexed.
                            if (entry.ReadBinaryHighscoreEntry(packetReader) &&
                                entry.TableIndex >= 0 && entry.TableIndex < globalScoreMap.Length)
                            {
                                remoteEntriesReceived = true;

                                if (!globalScoreMap[entry.TableIndex].ContainsKey(entry.PlayerName))
                                {
                                    globalScoreMap[entry.TableIndex].Add(entry.PlayerName,
                                        new List<ScoreEntry>());
                                }

                                globalScoreMap[entry.TableIndex][entry.PlayerName].Add(entry);
                            }
                        }
                    }
                }


                // Each pass sends one entry per queued gamer, taken from the end of its list.
                // Entries not flagged IsLocal are removed without being sent. An empty queue gets
                // a 0 marker, sent reliable and in order. Removal waits until after the foreach,
                // and only the last such gamer is removed per pass; other empty queues send their
                // marker again next pass.
                if (whoHasWhat.Count > 0)
                {
                    NetworkGamer lastSharingGamer = null;


                    foreach (KeyValuePair<NetworkGamer, List<ScoreEntry>> pair in whoHasWhat)
                    {
                        if (pair.Value.Count == 0)
                        {
                            packetWriter.Write((byte) 0);

                            localSession.LocalGamers[0].SendData(packetWriter,
                                SendDataOptions.ReliableInOrder, pair.Key);

                            lastSharingGamer = pair.Key;
                        }
                        else
                        {
                            if (pair.Value[pair.Value.Count - 1].IsLocal)
                            {
                                packetWriter.Write((byte) 1);

                                bool success = pair.Value[pair.Value.Count - 1].WriteBinaryHighscoreEntry(packetWriter);

                                if (success)
                                {
                                    localSession.LocalGamers[0].SendData(packetWriter,
                                        SendDataOptions.Reliable, pair.Key);
                                }
                                else
                                {
                                    // A failed write leaves partial bytes in the shared writer, so
                                    // the stream is emptied before the next message.
                                    packetWriter.Flush();
                                    packetWriter.BaseStream.SetLength(0);
                                }
                            }

                            pair.Value.RemoveAt(pair.Value.Count - 1);
                        }
                    }

                    if (lastSharingGamer != null)
                    {
                        whoHasWhat.Remove(lastSharingGamer);
                    }
                }
                else if (sessionRequiresShutdown)
                {
                    OnSessionEnded(null, null);
                }
            }
            catch (Exception)
            {
                if (localSession != null) localSession.Dispose();
                localSession = null;
                // After a traffic failure the huge delay keeps networking from starting again.
                delay = 1e30f;
            }
        }
    }

    /// <summary>
    /// Writes two files per table. highscores.xml holds the merged list. globalScores.xml holds
    /// every verified entry in globalScoreMap. Each entry is one GetEntryString line, and null or
    /// empty strings are skipped.
    /// </summary>
    private void SaveHighscores(StorageContainer saveSource)
    {
        string filename;
        bool disposeStorage = saveSource == null;

        // As in SaveSettings, a null container is replaced by a temporary one that is disposed
        // here.
        if (disposeStorage)
        {
            saveSource = new StorageContainer(SaveDirectory, true);
        }

        for (int i = 0; i < 1; ++i)
        {
            if (i == 0)
            {
                filename = Path.Combine(SaveDirectory, "highscores.xml");
            }
            else
            {
                filename = Path.Combine(SaveDirectory, "tableDataXP" + i + ".xml");
            }

            // The old file is deleted first, as in SaveSettings: the readers stop at the first
            // empty line, which ends each block, so a block appended after it would never be read.
            if (saveSource.FileExists(filename))
            {
                saveSource.DeleteFile(filename);
            }

            Stream data = saveSource.AppendToFile(filename);

            using (StreamWriter writer = new StreamWriter(data))
            {
                foreach (ScoreEntry entry in entries[i])
                {
                    string entryString = entry.GetEntryString();

                    if (entryString != null && entryString != string.Empty)
                    {
                        writer.WriteLine(entryString);
                    }
                }

                writer.WriteLine();
            }

            data.Close();

            if (i == 0)
            {
                // The second file is the one LoadHighscores reads back, marking its entries
                // verified.
                filename = Path.Combine(SaveDirectory, "globalScores.xml");
            }
            else
            {
                filename = Path.Combine(SaveDirectory, "globalDataXP" + i + ".xml");
            }

            if (saveSource.FileExists(filename))
            {
                saveSource.DeleteFile(filename);
            }

            data = saveSource.AppendToFile(filename);

            using (StreamWriter writer = new StreamWriter(data))
            {
                foreach (KeyValuePair<string, List<ScoreEntry>> map in globalScoreMap[i])
                {
                    foreach (ScoreEntry entry in map.Value)
                    {
                        if (entry.IsVerified)
                        {
                            string entryString = entry.GetEntryString();

                            if (entryString != null && entryString != string.Empty)
                            {
                                writer.WriteLine(entryString);
                            }
                        }
                    }
                }

                writer.WriteLine();
            }

            data.Close();
        }

        if (disposeStorage)
        {
            saveSource.DisposeContainer();
        }
    }

    /// <summary>
    /// Called by the session's SessionEnded event, and by Update with null arguments. It disposes
    /// the session and merges received entries into the ranked list. It drops all send queues and
    /// waits 15 seconds before the next search. gamertags is kept, so hosts joined before are not
    /// joined again.
    /// </summary>
    private void OnSessionEnded(object sender, NetworkSessionEndedEventArgs e)
    {
        if (localSession != null)
        {
            sessionAge = 0.0;
            sessionRequiresShutdown = false;

            localSession.Dispose();
            localSession = null;
            RegenerateHighscoreLists();
        }

        whoHasWhat = new Dictionary<NetworkGamer, List<ScoreEntry>>();
        delay = 15;
    }

    /// <summary>
    /// Drops the leaver's queue and marks scores dirty so Update merges and saves what was
    /// received.
    /// </summary>
    private void OnGamerLeaves(object sender, GamerLeftEventArgs e)
    {
        if (whoHasWhat.ContainsKey(e.Gamer))
        {
            whoHasWhat.Remove(e.Gamer);
        }

        ScoresDirty = true;
    }

    /// <summary>
    /// Turns off voice from remote gamers to every local gamer. It queues a copy of the merged
    /// entries for every joiner other than the first local gamer.
    /// </summary>
    private void OnGamerChanged(object sender, GamerJoinedEventArgs e)
    {
        if (!e.Gamer.IsLocal)
        {
            foreach (LocalNetworkGamer localGamer in localSession.LocalGamers)
            {
                localGamer.EnableSendVoice(e.Gamer, false);
            }
        }

        if (e.Gamer != localSession.LocalGamers[0])
        {
            {
                List<ScoreEntry> list = new List<ScoreEntry>();

                for (int i = 0; i < 1; ++i)
                {
                    list.InsertRange(0, entries[i]);
                }

                whoHasWhat.Add(e.Gamer, list);
            }
        }
    }

    // Regenerates the highscore list based on all plausible tables.
    private void RegenerateHighscoreLists()
    {
        // Runs two passes. First, each player's list is sorted by ScoreEntry's own comparison,
        // cleaned of neighbouring duplicates and cut to 11 entries. Second, all of them are
        // gathered into entries, sorted, cut to 200 and cleaned again. Only neighbours are
        // compared, so duplicates must end up adjacent after the sort.
        for (int tableIndex = 0; tableIndex < 1; ++tableIndex)
        {
            entries[tableIndex].Clear();

            foreach (KeyValuePair<string, List<ScoreEntry>> kvp in globalScoreMap[tableIndex])
            {
                if (kvp.Value.Count <= 0)
                {
                    continue;
                }

                kvp.Value.Sort();

                ScoreEntry last = kvp.Value[0];

                for (int i = 1, size = kvp.Value.Count; i != size; ++i)
                {
                    ScoreEntry entry = kvp.Value[i];

                    // For an exact match on name, time and score, the verified copy survives. For
                    // example, with an unverified 500 followed by a verified 500, the unverified
                    // one at i - 1 is removed. Stepping i back makes the loop look again at the
                    // slot that shifted into place.
                    if (entry.PlayerName == last.PlayerName && entry.Timestamp == last.Timestamp &&
                        entry.Score == last.Score)
                    {
                        if (entry.IsVerified)
                        {
                            kvp.Value.RemoveAt(i - 1);
                            last = entry;
                        }
                        else
                        {
                            kvp.Value.RemoveAt(i);
                        }

                        --i;
                        --size;
                    }
                    else if (entry.PlayerName == last.PlayerName)
                    {
                        // For the same player with different scores, the lower entry loses IsLocal
                        // and is removed if unverified. Equal scores at different times remove the
                        // unverified one; when both are verified, both are kept.
                        if (last.Score < entry.Score)
                        {
                            last.IsLocal = false;

                            if (!last.IsVerified)
                            {
                                kvp.Value.RemoveAt(i - 1);
                                --i;
                                --size;
                            }

                            last = entry;
                        }
                        else if (last.Score > entry.Score)
                        {
                            entry.IsLocal = false;

                            if (!entry.IsVerified)
                            {
                                kvp.Value.RemoveAt(i);
                                --i;
                                --size;
                            }
                            else
                            {
                                last = entry;
                            }
                        }
                        else if (!last.IsVerified)
                        {
                            kvp.Value.RemoveAt(i - 1);
                            --i;
                            --size;
                            last = entry;
                        }
                        else if (!entry.IsVerified)
                        {
                            kvp.Value.RemoveAt(i);
                            --i;
                            --size;
                        }
                        else
                        {
                            last = entry;
                        }
                    }
                    else
                    {
                        last = entry;
                    }
                }

                // Keeps the first 11 in sort order.
                if (kvp.Value.Count > 11)
                {
                    kvp.Value.RemoveRange(11, kvp.Value.Count - 11);
                }
            }

            foreach (KeyValuePair<string, List<ScoreEntry>> kvp in globalScoreMap[tableIndex])
            {
                foreach (ScoreEntry entry in kvp.Value)
                {
                    entries[tableIndex].Add(entry);
                }
            }

            if (entries[tableIndex].Count <= 0)
            {
                continue;
            }

            entries[tableIndex].Sort();

            // The cut to 200 happens before the cross-player cleanup, so the list can end up
            // shorter than 200.
            if (entries[tableIndex].Count > 200)
            {
                entries[tableIndex].RemoveRange(200, entries[tableIndex].Count - 200);
            }

            ScoreEntry last2 = entries[tableIndex][0];

            for (int i = 1, size = entries[tableIndex].Count; i != size; ++i)
            {
                ScoreEntry entry = entries[tableIndex][i];

                if (last2.Score == entry.Score && last2.PlayerName == entry.PlayerName &&
                    last2.Timestamp == entry.Timestamp)
                {
                    if (entry.IsVerified)
                    {
                        entries[tableIndex].RemoveAt(i - 1);
                        last2 = entry;
                    }
                    else
                    {
                        entries[tableIndex].RemoveAt(i);
                    }

                    --i;
                    --size;
                }
                else if (entry.PlayerName == last2.PlayerName)
                {
                    if (last2.Score < entry.Score)
                    {
                        last2.IsLocal = false;

                        if (!last2.IsVerified)
                        {
                            entries[tableIndex].RemoveAt(i - 1);
                            --i;
                            --size;
                        }

                        last2 = entry;
                    }
                    else if (last2.Score > entry.Score)
                    {
                        entry.IsLocal = false;

                        if (!entry.IsVerified)
                        {
                            entries[tableIndex].RemoveAt(i);
                            --i;
                            --size;
                        }
                        else
                        {
                            last2 = entry;
                        }
                    }
                    else if (!last2.IsVerified)
                    {
                        entries[tableIndex].RemoveAt(i - 1);
                        last2 = entry;
                        --i;
                        --size;
                    }
                    else if (!entry.IsVerified)
                    {
                        entries[tableIndex].RemoveAt(i);
                        --i;
                        --size;
                    }
                    else
                    {
                        last2 = entry;
                    }
                }


                else
                {
                    last2 = entry;
                }
            }
        }

        // True only when at least one host has been recorded from a joined session.
        remoteEntriesReceived = gamertags.Count > 0;

        // Handlers are called only when at least one is subscribed and the list is not empty.
        if (recordChanged != null && entries[0].Count > 0)
        {
            recordChanged(this, entries[0][0]);
        }
    }

    public void AddRecordChangedHandler(RecordChangedHandler callback)
    {
        recordChanged += callback;
    }

    public void RemoveRecordChangedHandler(RecordChangedHandler callback)
    {
        recordChanged -= callback;
    }

    /// <summary>
    /// Predicate type that FindComponent uses to test each component.
    /// </summary>
    public delegate bool ComponentMatcher<T>(T component);
}
