/// <summary>
/// Where a screen is in its transition, as GameScreen.Update sets it.
/// </summary>
public enum ScreenState
{
    TransitionOn,
    Active,
    TransitionOff,
    Hidden
}
