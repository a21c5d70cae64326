/// <summary>
/// Entry point: creates the Physics game, runs it, then disposes it.
/// </summary>
internal static class Program
{
    private static void Main(string[] args)
    {
        using (Physics game = new Physics())
        {
            game.Run();
        }
    }
}
