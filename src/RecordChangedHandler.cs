/// <summary>
/// Called with the top entry each time NetworkScoreComponent rebuilds its ranked list.
/// </summary>
public delegate void RecordChangedHandler(object sender, ScoreEntry topEntry);
