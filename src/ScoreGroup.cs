using System.Collections.Generic;

/// <summary>
/// A list of score entries for one leaderboard table.
/// </summary>
public sealed class ScoreGroup : List<ScoreEntry>
{
    private string mRegion;
    private bool mHasLoseReplayReturned;
}
