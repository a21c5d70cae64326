// Stand-in for the game maker's FloodedRenderEngine particles: every call is accepted and
// nothing is simulated or drawn.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FloodedRenderEngine
{
    public class ParticleEffectManager
    {
        private readonly ParticleSystem particleSystem = new ParticleSystem();

        public ParticleEffectManager(ContentManager content, GraphicsDevice graphicsDevice)
        {
        }

        public void RegisterParticleEffect(int id, string name, int count)
        {
        }

        public void UnregisterParticleEffect(int id)
        {
        }

        public void SpawnEffect(int id, Vector2 position, Color tint)
        {
        }

        public void RegisterParticleSystem(int id, string name)
        {
        }

        public void UnregisterParticleSystem(int id)
        {
        }

        /// <summary>One shared system serves every id, registered or not.</summary>
        public ParticleSystem GetParticleSystem(int id)
        {
            return particleSystem;
        }
    }

    public class ParticleSystem
    {
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
        }
    }

    public class PersonalParticleEmittor
    {
        public Vector2 Position;
        public Vector2 Velocity;

        public PersonalParticleEmittor(float particlesPerSecond, ParticleSystem particleSystem, Vector2 position, Vector2 velocity, bool startStopped)
        {
            Position = position;
            Velocity = velocity;
        }

        public void Update(float elapsedSeconds)
        {
        }

        public void Stop()
        {
        }

        public void Resume()
        {
        }
    }
}
