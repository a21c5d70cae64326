/// <summary>
/// Particle effects that IntroScreen registers, by name.
/// </summary>
internal enum ParticleAssets
{
    IntroSmokeLeft,
    IntroSmokeRight
}
