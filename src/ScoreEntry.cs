using System;

public sealed class ScoreEntry : IComparable<ScoreEntry>
{
    public DateTime Timestamp;
    public string PlayerName;
    public long Score;
    public string Details;
    public int Stage;
    public int Lives;
    public long Duration;
    public int Kills;
    public string Region;
    public string Badge;
    public bool IsVerified;
    public bool IsLocal;
    private string mGameData;
    private string mReplayData;
    private string mReplayRaceData;
    private string mClanName;

    /// <summary>
    /// Sorts by score descending, then by player name descending, then by newer timestamp first. A
    /// null compares after any entry. PlayerName must not be null when scores tie.
    /// </summary>
    public int CompareTo(ScoreEntry right)
    {
        bool desc = true;

        if (right == null)
        {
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
            int tempCompare = right.PlayerName.CompareTo(PlayerName);
            if (tempCompare != 0)
            {
                return tempCompare;
            }
            else
            {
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
}
