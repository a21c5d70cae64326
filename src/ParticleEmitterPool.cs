internal sealed partial class ParticleEmitterPool
{
    /// <summary>
    /// The banners a TransitionSprite can show; each value is also its texture's key.
    /// </summary>
    public enum EmitterSettings
    {
        Title,
        Ready,
        Go
    }
}
