/// <summary>
/// Particle systems that GameplayScreen registers in slots 0 to 7, by name.
/// </summary>
internal enum ParticleEffectNames
{
    CarExplosion,
    CarExplosion2,
    ShipSmoke,
    Explosion,
    ExplosionSmoke,
    CarDustSmoke,
    CarExhaustSmoke,
    CarBoost
}
