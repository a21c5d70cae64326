/*
 * Simulates pooled debris sprites thrown outward from a point, each with a height value that rises
 * and falls back to the ground. Each spark is drawn as a sprite plus an offset dark shadow.
 * SparkPool reuses inactive sparks on Spawn and updates and draws only active ones. Positions are
 * drawn as given, without the 16 scale used for physics bodies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine;
using FloodedRenderEngine.TileEngine;

namespace Avoider
{
    sealed class Spark
    {
        public bool IsActive;
        private Vector2 Position;
        private int TileID;
        private DrawRequest ExplosionDR;
        private float Alpha;
        private float LifeTime;
        private Vector3 Throw;

        public Spark(Vector2 Position, int TileID)
        {
            //set up what everything draws out...
            ExplosionDR = new DrawRequest();
            ExplosionDR.texture = NetworkScoreComponent.DefaultMaterial.Texture;
            ExplosionDR.pivot = new Vector2(0.5f);
            ExplosionDR.isPivotRelative = true;
            ExplosionDR.tint = Color.White;
            ExplosionDR.scaleRatio = new Vector2(1);

            //set the explosion up...
            Reset(Position, TileID);
        }

        //set it up..
        public void Reset(Vector2 Position, int TileID)
        {
            // The incoming number picks a sprite by name, appended to the "spr_exp_" prefix.
            this.TileID = NetworkScoreComponent.DefaultMaterial.GetTileByName("spr_exp_" + TileID.ToString()).TileIndex;

            ExplosionDR.sourceRectangle = NetworkScoreComponent.DefaultMaterial.Tiles[this.TileID].SourceRectangle;

            //determine a force...
            Throw = new Vector3(RandomHelper.RandomRange(-1000, 1000), RandomHelper.RandomRange(-1000, 1000), RandomHelper.RandomRange(0, 10));

            // Starting point of the throw; Update moves it by the horizontal throw each frame.
            this.Position = Position;

            // A random rotation between 0 and π, fixed for the spark's life.
            ExplosionDR.rotation = RandomHelper.RandomRange(0, MathHelper.Pi);

            IsActive = true;

            // Alpha here acts as the spark's height above the ground, starting at zero.
            Alpha= 0;
            // The throw stops within a second and the spark lands by about 2.25 s; it fades out over
            // its last second and then goes inactive, free for reuse.
            LifeTime = 3f;
        }

        //move around the alive actors...
        public void Update(float timeDelta)
        {
            if (!IsActive)
                return;

            //drag it...
            Alpha = Math.Max(0, Alpha - (timeDelta * 2.0f));

            //move it ...
            if (Throw.X > 0)
                Throw.X = Math.Max(0, Throw.X - (timeDelta * 1000));
            else if (Throw.X < 0)
                Throw.X = Math.Min(0, Throw.X + (timeDelta * 1000));

            // Each horizontal throw component decays toward zero at 1000 per second, so even the
            // largest throw of 1000 stops within one second. A throw of 600 stops after 0.6 s,
            // having carried the spark about 180 units.
            if (Throw.Y > 0)
                Throw.Y = Math.Max(0, Throw.Y - (timeDelta * 1000));
            else if (Throw.Y < 0)
                Throw.Y = Math.Min(0, Throw.Y + (timeDelta * 1000));

            // Vertical speed drops by 10 per second down to -5, so height first rises and then
            // sinks back.
            if(Throw.Z > -5)
                Throw.Z = Math.Max(-5, Throw.Z - (timeDelta * 10));

            //move along..
            Position.X += Throw.X * timeDelta;
            Position.Y += Throw.Y * timeDelta;
            // Height gains Throw.Z per second on top of the steady pull of 2 per second above, and
            // is clamped so it never goes below zero.
            Alpha = Math.Max(0, Alpha + (Throw.Z * timeDelta));

            LifeTime -= timeDelta;
            
            if (LifeTime < 0)
                Deactivate();
        }

        //Draw...
        public void Draw(float timeDelta)
        {
            // Fully visible until the last second of the lifetime, then fading to nothing.
            float CurrentAlpha = MathHelper.Clamp(LifeTime, 0, 1);

            //draw explosion...
            ExplosionDR.tint = Color.Black * (1 - Alpha) * 0.5f * CurrentAlpha;
            // Each unit of height moves the shadow 50 pixels down-left and adds half the sprite's
            // size to its scale.
            ExplosionDR.position = Position + new Vector2(-50 * Alpha, 50 * Alpha);
            ExplosionDR.scaleRatio = new Vector2(1 + (0.5f * Alpha));
            DrawingManager.DrawOnLayer(ExplosionDR, 5, DrawingBlendingType.Additive);

            //draw explosion...
            ExplosionDR.tint =  Color.White * CurrentAlpha;
            ExplosionDR.position = Position;
            ExplosionDR.scaleRatio = new Vector2(1 + (0.5f * Alpha));
            DrawingManager.DrawOnLayer(ExplosionDR, 5, DrawingBlendingType.Additive);
        }

        //die...
        public void Deactivate()
        {
            // Only the flag changes, and the pool picks this spark up again on a later Spawn.
            IsActive = false;
        }
    }

    //list of explosions to draw
    sealed class SparkPool : List<Spark>
    {
        public SparkPool()
            : base()
        {
        }

        //spawn an explosions...
        public void Spawn(Vector2 pos, int TileID)
        {
            // The first inactive spark is reused, so the list only grows while every existing
            // spark is in flight.
            foreach (Spark ExplosionIter in this)
            {
                if (!ExplosionIter.IsActive)
                {
                    ExplosionIter.Reset(pos, TileID);
                    return;
                }
            }

            base.Add(new Spark(pos, TileID));
        }

        //sim all...
        public void Update(float timeDelta)
        {
            foreach (Spark ExplosionIter in this)
            {
                if (!ExplosionIter.IsActive)
                    continue;

                ExplosionIter.Update(timeDelta);
            }
        }
        
        //draw all..
        public void Draw(float timeDelta)
        {
            foreach (Spark ExplosionIter in this)
            {
                if (!ExplosionIter.IsActive)
                    continue;

                ExplosionIter.Draw(timeDelta);
            }
        }
    }
}
