using System.Collections.Generic;

/// <summary>
/// A list of score entries for one leaderboard table.
/// </summary>
public sealed class ScoreGroup : List<ScoreEntry>
{
    private string mRegion;
    private bool mHasLoseReplayReturned;

    public void SetTitle(string title)
    {
        mRegion = title;
    }

    public string GetTitle()
    {
        return mRegion;
    }

    /// <summary>
    /// A local page lists the ranked entries with their badges.
    /// </summary>
    public void SetLocal(bool isLocal)
    {
        mHasLoseReplayReturned = isLocal;
    }

    public bool HasLoseReplay()
    {
        return mHasLoseReplayReturned;
    }
}
