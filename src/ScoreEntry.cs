/*
 * A leaderboard entry with an ordering and two serialised forms. CompareTo puts higher scores
 * first, then reverses the player-name order, then puts newer timestamps first. GetEntryString and
 * ReadEntry use a ten-field, tab-separated text line. WriteBinaryHighscoreEntry and
 * ReadBinaryHighscoreEntry write and read the same fields in another order. Neither form carries
 * the score text, rank, badge, gamertag or replay strings.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework.Net;

public sealed class ScoreEntry : IComparable<ScoreEntry>
{
    public DateTime Timestamp;
    public string PlayerName;
    public long Score;
    public string Details;
    public int Stage;
    public int Lives;
    public long Duration;
    public int TableIndex;
    public string Rank;
    public string Badge;
    public bool IsVerified;
    public bool IsLocal;
    private string mScoreText;
    private string mReplayData;
    private string mReplayRaceData;
    private string mGamertag;

    public int CompareTo(ScoreEntry right)
    {
        // With desc true, a higher score sorts first; for example, this at 500 against right at
        // 700 returns 1, so this sorts after right.
        bool desc = true;

        if (right == null)
        {
            // A null entry sorts after every real one.
            return -1;
        }
        else if (right.Score > Score)
        {
            return desc ? 1 : -1;
        }
        else if (right.Score < Score)
        {
            return desc ? -1 : 1;
        }
        else
        {
            // On equal scores this compares right to this, which reverses name order, so B sorts
            // before A.
            int tempCompare = right.PlayerName.CompareTo(PlayerName);
            if (tempCompare != 0)
            {
                return tempCompare;
            }
            else
            {
                // On equal scores and names, the newer timestamp sorts first; only a full match
                // returns 0.
                if (right.Timestamp > Timestamp)
                {
                    return desc ? 1 : -1;
                }
                else if (right.Timestamp < Timestamp)
                {
                    return desc ? -1 : 1;
                }
                else
                {
                    return 0;
                }
            }
        }
    }

    public void SetGamertag(string gamertag)
    {
        mGamertag = gamertag;
    }

    public void SetScoreText(string scoreText)
    {
        mScoreText = scoreText;
    }

    /// <summary>
    /// The score as shown on the boards; an entry given no score text shows its score.
    /// </summary>
    public string GetScoreText()
    {
        // Only null falls back to the number. An empty string stays empty, and the boards then
        // hide the rank and details for that row.
        return mScoreText ?? Score.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// One line with every field that the ranking and the boards read back, separated by tabs.
    /// </summary>
    public string GetEntryString()
    {
        if (PlayerName == null)
        {
            return null;
        }

        // The order is ticks, score, stage, lives, duration, table index, verified, local, name,
        // details. The invariant culture keeps numbers readable on any machine culture. A tab
        // inside the name or details makes more than ten fields, which ReadEntry rejects.
        return string.Join("\t", Timestamp.Ticks.ToString(CultureInfo.InvariantCulture), Score.ToString(CultureInfo.InvariantCulture),
            Stage.ToString(CultureInfo.InvariantCulture), Lives.ToString(CultureInfo.InvariantCulture), Duration.ToString(CultureInfo.InvariantCulture),
            TableIndex.ToString(CultureInfo.InvariantCulture), IsVerified ? "1" : "0", IsLocal ? "1" : "0", PlayerName, Details ?? string.Empty);
    }

    /// <summary>
    /// Reads a line written by GetEntryString. A malformed line gives false.
    /// </summary>
    public bool ReadEntry(string line)
    {
        string[] fields = line.Split('\t');
        long ticks;

        // The tick range is checked because the DateTime constructor throws outside it. The name
        // must be non-empty, and details may be empty.
        if (fields.Length != 10 || !long.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks) ||
            ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks ||
            !long.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out Score) ||
            !int.TryParse(fields[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out Stage) ||
            !int.TryParse(fields[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out Lives) ||
            !long.TryParse(fields[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out Duration) ||
            !int.TryParse(fields[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out TableIndex) ||
            fields[8].Length == 0)
        {
            return false;
        }

        Timestamp = new DateTime(ticks);
        // Only the text "1" reads as true; any other flag value reads as false.
        IsVerified = fields[6] == "1";
        IsLocal = fields[7] == "1";
        PlayerName = fields[8];
        Details = fields[9];
        return true;
    }

    /// <summary>
    /// Writes the fields that the ranking reads. An entry with no player name is not written.
    /// </summary>
    public bool WriteBinaryHighscoreEntry(PacketWriter writer)
    {
        if (PlayerName == null)
        {
            return false;
        }

        // The order is name, score, ticks, details, stage, lives, duration, table index, verified,
        // local; the reader must follow it exactly.
        writer.Write(PlayerName);
        writer.Write(Score);
        writer.Write(Timestamp.Ticks);
        writer.Write(Details ?? string.Empty);
        writer.Write(Stage);
        writer.Write(Lives);
        writer.Write(Duration);
        writer.Write(TableIndex);
        writer.Write(IsVerified);
        writer.Write(IsLocal);
        return true;
    }

    /// <summary>
    /// Reads what WriteBinaryHighscoreEntry wrote; a short or bad packet gives false.
    /// </summary>
    public bool ReadBinaryHighscoreEntry(PacketReader reader)
    {
        try
        {
            string playerName = reader.ReadString();
            long score = reader.ReadInt64();
            long ticks = reader.ReadInt64();
            string details = reader.ReadString();
            int stage = reader.ReadInt32();
            int lives = reader.ReadInt32();
            long duration = reader.ReadInt64();
            int tableIndex = reader.ReadInt32();
            bool isVerified = reader.ReadBoolean();
            bool isLocal = reader.ReadBoolean();

            // Checked after every read, so an empty name or out-of-range ticks returns false and
            // leaves the entry untouched.
            if (playerName.Length == 0 || ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
            {
                return false;
            }

            PlayerName = playerName;
            Score = score;
            Timestamp = new DateTime(ticks);
            Details = details;
            Stage = stage;
            Lives = lives;
            Duration = duration;
            TableIndex = tableIndex;
            IsVerified = isVerified;
            IsLocal = isLocal;
            return true;
        }
        catch (System.IO.IOException)
        {
            // Reading past the packet's end throws EndOfStreamException, which is an IOException,
            // so a short packet returns false.
            return false;
        }
    }
}
