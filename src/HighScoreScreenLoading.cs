using Microsoft.Xna.Framework.Graphics;

internal sealed partial class HighScoreScreen
{
    /// <summary>
    /// Runs on the loading thread: the card textures, then the score groups, then the screen
    /// counts as loaded.
    /// </summary>
    private void StartLoading()
    {
        mLeaderboardPanel = GetScreenManager().GetContent().Load<Texture2D>("leaderboardPanel");
        mEntryBackground = GetScreenManager().GetContent().Load<Texture2D>("entryBackground");
        mLeaderBoardData = SaveSlotFactory.GetScoreGroups();
        base.LoadContent();
    }
}
