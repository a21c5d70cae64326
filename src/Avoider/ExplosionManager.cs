/*
 * Pools short-lived blasts that shrink and fade for half a second and then detonate. A detonation
 * pushes nearby physics bodies, emits sparks and particles, and plays a sound. BlastPool revives
 * an inactive Blast or adds a new one on Spawn, and runs Update and Draw only on active ones.
 * Blast positions are in physics units and are scaled by 16 to pixels for drawing and particles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine;
using FloodedRenderEngine.TileEngine;
using FarseerPhysics;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;

namespace Avoider
{
    //handles a list of explosions...
    sealed class BlastPool : List<Blast>
    {
        /// <summary>
        /// Shared spark emitter passed to every Blast this pool creates.
        /// </summary>
        SparkPool2 _Sparks;

        public BlastPool(SparkPool2 Sparks)
        {
            this._Sparks = Sparks;
        }

        //spawns an explosions..
        public void Spawn(Vector2 Position, float Rotation)
        {
            // The first inactive blast is reused, so the list only grows while every existing
            // blast is busy.
            foreach (Blast ExplosionIter in this)
            {
                if (!ExplosionIter.IsActive)
                {
                    ExplosionIter.Reset(Position, Rotation);
                    return;
                }
            }

            base.Add(new Blast(_Sparks, Position, Rotation));
        }

        //simulates the actors...
        public void Update(float timeDelta)
        {
            foreach (Blast ExplosionIter in this)
            {
                if (!ExplosionIter.IsActive)
                    continue;

                ExplosionIter.Update(timeDelta);
            }
        }

        //draws the actors...
        public void Draw(float timeDelta)
        {
            foreach (Blast ExplosionIter in this)
            {
                if (!ExplosionIter.IsActive)
                    continue;

                ExplosionIter.Draw(timeDelta);
            }
        }
    }

    //individual explosions...
    sealed class Blast
    {
        public bool IsActive;
      
        private Vector2 Position;
        private int TileID;
        private DrawRequest ExplosionDR;

        private DrawRequest ShadowDR;

        private float Alpha;
        private SparkPool2 _Sparks;


        public Blast(SparkPool2 Sparks, Vector2 Position, float Rotation)
        {
            this._Sparks = Sparks;
            // Tile lookups happen once per Blast; Reset only changes position, rotation and the
            // countdown.
            TileID = NetworkScoreComponent.DefaultMaterial.GetTileByName(StringTable.Get(-1914063630)).TileIndex;

            //set up what everything draws out...
            ExplosionDR = new DrawRequest();
            ExplosionDR.texture = NetworkScoreComponent.DefaultMaterial.Texture;
            ExplosionDR.pivot = new Vector2(0.5f);
            ExplosionDR.isPivotRelative = true;
            ExplosionDR.tint = Color.White;
            ExplosionDR.scaleRatio = new Vector2(1);
            ExplosionDR.sourceRectangle = NetworkScoreComponent.DefaultMaterial.Tiles[TileID].SourceRectangle;

            ShadowDR = new DrawRequest();
            ShadowDR.texture = NetworkScoreComponent.DefaultMaterial.Texture;
            ShadowDR.pivot = new Vector2(0.5f);
            ShadowDR.isPivotRelative = true;
            ShadowDR.tint = Color.White * 0.2f;
            ShadowDR.scaleRatio = new Vector2(1);
            ShadowDR.sourceRectangle = NetworkScoreComponent.DefaultMaterial.GetTileByName(StringTable.Get(-1914061060)).SourceRectangle;

            //set the explosion up...
            Reset(Position, Rotation);
        }

        //sets the explosions up...
        public void Reset(Vector2 Position, float Rotation)
        {
            this.Position = Position;
            ExplosionDR.rotation = Rotation;
            ShadowDR.rotation = Rotation;

            IsActive = true;
            // Alpha doubles as the countdown: it falls by 2 per second, so a blast lasts 0.5 s.
            Alpha = 1;
        }

        //animates over time...
        public void Update(float timeDelta)
        {
            if (!IsActive)
                return;

            // Clamped at 0 so the equality test below fires once, after which the blast is
            // inactive.
            Alpha = Math.Max(0, Alpha - (timeDelta * 2));

            if (Alpha == 0)
            {
                Explode();
                Deactivate();
            }
        }

        //draws...
        public void Draw(float timeDelta)
        {
            Vector2 TestPos = Position * 16;
            if (!GameplayScreen.SceneCamera.OnScreen(TestPos, ExplosionDR.sourceRectangle.Value.Width * 0.5f))
                return;

            // As Alpha falls from 1 to 0, the shadow brightens from invisible to full and its
            // offset shrinks from (-50, 50) to zero. Both sprites shrink from full size to half
            // over the same span.
            ShadowDR.tint = Color.White * (1 - Alpha);
            ShadowDR.position = TestPos + new Vector2(-50 * Alpha, 50 * Alpha);
            ShadowDR.scaleRatio = new Vector2(0.5f + (0.5f * Alpha));
            DrawingManager.DrawOnLayer(ShadowDR, 5, DrawingBlendingType.Additive);

            ExplosionDR.position = TestPos;
            ExplosionDR.scaleRatio = new Vector2(0.5f + (0.5f * Alpha));
            DrawingManager.DrawOnLayer(ExplosionDR, 5, DrawingBlendingType.Additive);
        }

        //blows thing up
        private void Explode()
        {
            Vector2 AABBPos;
            Vector2 AABBPos2;

            // The sparks receive the blast position in physics units.
            _Sparks.Emit(Position);
            Vector2 Center = Position;

            //collide with stuff...
            AABBPos = Center - new Vector2(5, 5);
            // The query box spans 5 units each way (160 pixels at 16 per unit), much wider than
            // the distance cutoff applied below.
            AABBPos2 = Center + new Vector2(5, 5);

            AABB _Area = new AABB(ref AABBPos, ref AABBPos2);

            //simulate other..
            Physics.World.QueryAABB(fixture =>
            {
                // Only dynamic, non-sensor bodies are pushed, which leaves out the sensor bodies
                // of seekers.
                if(fixture.Body.BodyType == BodyType.Dynamic && fixture.Body.IsSensor == false)
                {
                    Vector2 delta = fixture.Body.Position - Center;
                    float distSq = delta.LengthSquared();
                    delta.Normalize();
                    //distance cutoff
                    if (distSq < 2.5f)
                    {
                        // A squared distance under 2.5 means within about 1.58 units, roughly 25
                        // pixels. The push is a fixed 20 along the outward direction, whatever the
                        // distance inside that radius.
                        delta *= 20.0f;
                        fixture.Body.ApplyForceAtLocalPoint(delta, Vector2.Zero);
                    }
                }
                // Returning true keeps the query going through every fixture in the box.
                return true;
            }, ref _Area);

            //explosion simulation effects...
            ParticleSystem Particles = SceneManager.ParticleEffectManager.GetParticleSystem((int)ParticleEffectNames.Explosion);
            // Adds 70 explosion particles and then 20 smoke particles, all at the blast's pixel
            // position with zero velocity.
            for (int i = 0; i < 70; i++)
                Particles.AddParticle(new Vector3(Position * 16, 0), Vector3.Zero);

            Particles = SceneManager.ParticleEffectManager.GetParticleSystem((int)ParticleEffectNames.ExplosionSmoke);
            for (int i = 0; i < 20; i++)
                Particles.AddParticle(new Vector3(Position * 16, 0), Vector3.Zero);

            AudioManager.PlayCue(SoundCategory.SFX, "snd_exp");
        }

        //dies... 
        public void Deactivate()
        {
            // Only the flag is cleared, and the pool reuses this blast on a later Spawn.
            IsActive = false;
        }
    }
}
