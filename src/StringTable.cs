/// <summary>
/// Gives the text for a key. The shipped text stays hidden, so each key gives its own number as
/// text, and content, cue and tile names taken from it are that number.
/// </summary>
public static class StringTable
{
    public static string Get(int key)
    {
        return IntStringCache.ToCachedString(key);
    }
}
