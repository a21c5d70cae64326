using System.Collections.Generic;

/// <summary>
/// A list of score entries for one leaderboard table.
/// </summary>
public sealed class ScoreGroup : List<ScoreEntry>
{
    private string mTitle;
    private bool mIsLocal;

    public void SetTitle(string title)
    {
        mTitle = title;
    }

    public string GetTitle()
    {
        return mTitle;
    }

    /// <summary>
    /// A local page lists the ranked entries with their badges.
    /// </summary>
    public void SetLocal(bool isLocal)
    {
        mIsLocal = isLocal;
    }

    public bool IsLocal()
    {
        return mIsLocal;
    }
}
