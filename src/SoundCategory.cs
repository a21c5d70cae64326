/// <summary>
/// A sound bank pair; AudioManager opens Sounds_&lt;name&gt;.xsb and .xwb for each.
/// </summary>
public enum SoundCategory
{
    SFX
}
