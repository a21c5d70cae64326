/*
 * Runs pooled floating seekers that steer toward a target given in pixels, release one drop when
 * they get close, and then drift off and retire. SeekerPool owns the seekers: Spawn revives the
 * first inactive one through Reset or appends a new one, and Update and Draw touch only active
 * entries. Each Seeker wraps a physics sensor body kept in physics units (pixels divided by 16)
 * and re-aims it at its target on every Update. When in range it hands its position to one of the
 * two managers the pool shares with every seeker.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine;
using FloodedRenderEngine.TileEngine;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

namespace Avoider
{
    //handles all the balloons...
    sealed class SeekerPool : List<Seeker>
    {
        /// <summary>
        /// Shared with every Seeker the pool creates, and receives the drop for seekers spawned
        /// with IsEnemy false.
        /// </summary>
        private CollisionBurstPool PlayerManager;
        private BodyPool _EnemyManager;

        /// <summary>
        /// Spawn adds one to it. Each Update recomputes it as the number of active seekers still
        /// holding a charge, so between those calls it can be higher than that count.
        /// </summary>
        public int ActiveCount;

        public SeekerPool(CollisionBurstPool PlayerManager, BodyPool EnemyManager)
        {
            ActiveCount = 0;
            this.PlayerManager = PlayerManager;
            this._EnemyManager = EnemyManager;
        }

        public void Spawn(Vector2 Position, Vector2 Target)
        {
            Spawn(Position, Target, false);
        }

        public void SpawnHoming(Vector2 Position, Vector2 Target)
        {
            Spawn(Position, Target, true);
        }

        private void Spawn(Vector2 Position, Vector2 Target, bool IsEnemy)
        {
            // Counted before the search so the new seeker is included until the next Update
            // recount.
            ActiveCount++;

            // Reuses the first inactive seeker instead of allocating, so the list only grows when
            // every existing seeker is active.
            foreach(Seeker BalloonIter in this)
            {
                if(!BalloonIter.IsActive)
                {
                    BalloonIter.Reset(Position, Target, IsEnemy );
                    return;
                }
            }

            base.Add(new Seeker(PlayerManager, _EnemyManager, Position, Target, IsEnemy));
        }

        public void Update(float timeDelta)
        {
            // Rebuilt from scratch each frame; spent seekers that are still drifting away stay
            // active but are not counted.
            ActiveCount = 0;

            foreach (Seeker BalloonIter in this)
            {
                if (!BalloonIter.IsActive)
                    continue;

                BalloonIter.Update(timeDelta);

                if (BalloonIter.charges > 0)
                    ActiveCount++;
            }
        }

        public void Draw(float timeDelta)
        {
            foreach (Seeker BalloonIter in this)
            {
                if (!BalloonIter.IsActive)
                    continue;

                BalloonIter.Draw(timeDelta);
            }
        }
    }

    //one individual balloon...
    sealed class Seeker
    {
        /// <summary>
        /// Cleared only by Deactivate; the pool skips inactive seekers and hands them out again on
        /// the next Spawn.
        /// </summary>
        public bool IsActive;

        private FarseerPhysics.Dynamics.Body BalloonBody;
        private CollisionBurstPool PlayerManager;
        private BodyPool _EnemyManager;
        /// <summary>
        /// Reset does not touch this, so a reused seeker keeps whatever value the timer last
        /// reached. A new one starts at zero and must tick below zero before it can fire.
        /// </summary>
        private float ShootTimer;
        public int charges;
        private bool IsEnemy;
        private int BalloonTileID;
        private DrawRequest BalloonDrawReq;
        private DrawRequest BalloonOutlineDrawReq;
        private PersonalParticleEmittor EmitHelium, EmitHelium2;
        private Vector2 TargetPosition;

        public Seeker(CollisionBurstPool PlayerManager, BodyPool EnemyManager, Vector2 Position, Vector2 Target, bool IsEnemy)
        {
            this.PlayerManager = PlayerManager;
            this._EnemyManager = EnemyManager;

            // The body is 2.5 by 1.875 physics units, which is 40 by 30 pixels at the
            // 16-pixels-per-unit scale used throughout.
            BalloonBody = BodyFactory.CreateRectangle(Physics.World, 2.5f, 1.875f, 1f, Vector2.Zero);

            BalloonBody.BodyType = BodyType.Dynamic;
            BalloonBody.Restitution = 0.3f;
            BalloonBody.Friction = 0.1f;
            BalloonBody.FixedRotation = true;
            BalloonBody.IgnoreGravity = true;
            // With no categories and IsSensor set, the body moves under applied forces only and
            // neither pushes nor is pushed. Blast.Explode's query also skips it because it is a
            // sensor.
            BalloonBody.CollidesWith = Category.None;
            BalloonBody.CollisionCategories = Category.None;
            
            
            BalloonBody.IsSensor = true;

            BalloonDrawReq = new DrawRequest();
            BalloonDrawReq.texture = NetworkScoreComponent.DefaultMaterial.Texture;
            BalloonDrawReq.pivot = new Vector2(0.5f);
            BalloonDrawReq.isPivotRelative = true;
            BalloonDrawReq.scaleRatio = new Vector2(1);
            BalloonDrawReq.rotation = 0;
            BalloonDrawReq.tint = Color.White;

            
            BalloonOutlineDrawReq = new DrawRequest();
            BalloonOutlineDrawReq.texture = NetworkScoreComponent.DefaultMaterial.Texture;
            BalloonOutlineDrawReq.pivot = new Vector2(0.5f);
            BalloonOutlineDrawReq.isPivotRelative = true;
            BalloonOutlineDrawReq.scaleRatio = new Vector2(1);
            BalloonOutlineDrawReq.rotation = 0;
            BalloonOutlineDrawReq.tint = Color.White * 0.2f;

            // Created at the body's starting position before Reset places it; Update moves both
            // emitters every frame anyway.
            EmitHelium = new PersonalParticleEmittor(60, SceneManager.ParticleEffectManager.GetParticleSystem((int)ParticleEffectNames.ShipSmoke), BalloonBody.Position * 16, Vector2.Zero, false);
            EmitHelium2 = new PersonalParticleEmittor(60, SceneManager.ParticleEffectManager.GetParticleSystem((int)ParticleEffectNames.ShipSmoke), BalloonBody.Position * 16, Vector2.Zero, false);

            Reset(Position, Target, IsEnemy);
        }

        public void Reset(Vector2 Position, Vector2 Target, bool IsEnemy)
        {
            IsActive = true;
            this.IsEnemy = IsEnemy;
            this.TargetPosition = Target;

            // A zero target means none was given, so the seeker heads for the map centre in
            // pixels. For example, 100 by 50 tiles of 16 pixels gives (800, 400).
            if (this.TargetPosition == Vector2.Zero)
            {
                this.TargetPosition = new Vector2(GameplayScreen.CurrentMap.MapDimensions.X * GameplayScreen.CurrentMap.TileSize.X * 0.5f, GameplayScreen.CurrentMap.MapDimensions.Y * GameplayScreen.CurrentMap.TileSize.Y * 0.5f);
            }
            else
            {
                this.TargetPosition = Target;
            }

            if (this.IsEnemy)
            {
                //get the enemy balloon tileid
                BalloonTileID = NetworkScoreComponent.DefaultMaterial.GetTileByName("spr_bmo_enemy").TileIndex;

                //update the balloon dr information
                BalloonDrawReq.sourceRectangle = NetworkScoreComponent.DefaultMaterial.Tiles[BalloonTileID].SourceRectangle;

                BalloonOutlineDrawReq.sourceRectangle = NetworkScoreComponent.DefaultMaterial.GetTileByName("spr_bmo_outline").SourceRectangle;
            }
            else
            {
                //get the player balloon tileid
                BalloonTileID = NetworkScoreComponent.DefaultMaterial.GetTileByName("spr_bmo_player").TileIndex;

                //update the balloon dr information
                BalloonDrawReq.sourceRectangle = NetworkScoreComponent.DefaultMaterial.Tiles[BalloonTileID].SourceRectangle;

                BalloonOutlineDrawReq.sourceRectangle = NetworkScoreComponent.DefaultMaterial.GetTileByName("spr_bmo_outline").SourceRectangle;
            }

            // Callers pass pixel positions, but the body lives in physics units, so divide by 16.
            Vector2 BPosition = new Vector2(Position.X / 16.0f, Position.Y / 16.0f);

            BalloonBody.Position = BPosition;
            BalloonBody.Rotation = 0.0f;
            BalloonBody.Enabled = true;
            // Clears velocity left over from a previous use, so a recycled seeker starts at rest.
            BalloonBody.ResetDynamics();

            // One charge means one drop per spawn.
            charges = 1;
            BalloonBody.AngularDamping = 1.0f;
            BalloonBody.LinearDamping = 3.0f;
        }

        public void Update(float timeDelta)
        {
            // The seeker also gives up once the player is inactive, even with its charge unspent.
            if (charges <= 0 || !GameplayScreen.Player.IsActive)
            {
                //float away once spent...
                Vector2 Drift = new Vector2(0, 1500);
                // The push follows the last heading, because Rotation is only updated in the
                // active branch. The linear damping of 3 set in Reset limits how fast it goes.
                BalloonBody.ApplyForce(BalloonBody.GetWorldVector(Drift));

                // Retired only once it is farther from the player than one back-buffer width, so
                // it normally leaves the screen before vanishing.
                if (Vector2.Distance(GameplayScreen.Player.GetPixelPosition(), BalloonBody.Position * 16) > NetworkScoreComponent.BackBufferSize.X)
                    Deactivate();
            }
            else
            {
                // Fires only within 100 pixels of the target, comparing in pixels by scaling the
                // body position by 16. The drop position is then passed to the manager in physics
                // units.
                if (ShootTimer < 0 && charges > 0 && Vector2.Distance(TargetPosition, BalloonBody.Position * 16) < 100)
                {
                    if (this.IsEnemy)
                    {
                        _EnemyManager.Spawn(BalloonBody.Position);
                    }
                    else
                    {
                        PlayerManager.SpawnAt(BalloonBody.Position);
                    }

                    charges--;
                    // Cooldown of 0.15 seconds before another drop can fire.
                    ShootTimer = 0.15f;
                }

                ShootTimer -= timeDelta;

                //rot the balloon to follow target!
                float Alpha = (float)Math.Atan2(TargetPosition.Y - (BalloonBody.Position.Y * 16), TargetPosition.X - (BalloonBody.Position.X * 16));
                // The thrust below points along local +Y, and rotating by the angle to the target
                // minus a quarter turn lines local +Y up with that direction. Example: a target
                // straight to the right gives atan2 = 0 and rotation -π/2, so local (0, 800)
                // becomes world (800, 0).
                Alpha -= MathHelper.PiOver2;
                BalloonBody.FixedRotation = true;
                BalloonBody.Rotation = Alpha;

                //move balloon up less so it goes slower...
                Vector2 Force = new Vector2(0, 800);
                BalloonBody.ApplyForce(BalloonBody.GetWorldVector(Force));
            }

            // The body's local X axis, rotated into world space, gives the sideways direction. The
            // two helium emitters sit 30 pixels either side of the centre along it.
            Vector2 Forwards = new Vector2(1, 0);

            Matrix rotation = Matrix.CreateRotationZ(BalloonBody.Rotation);
            Vector2 vec = Vector2.Transform(Forwards, rotation);

            Vector2 LeftBalloon = new Vector2(vec.X * 30.0f, vec.Y * 30.0f);
            Vector2 RightBalloon = new Vector2(vec.X * -30.0f, vec.Y * -30.0f);

            EmitHelium.Position = BalloonBody.Position * 16 + LeftBalloon;
            EmitHelium.Update(timeDelta);

            EmitHelium2.Position = BalloonBody.Position * 16 + RightBalloon;
            EmitHelium2.Update(timeDelta);
        }

        public void Draw(float timeDelta)
        {
            Vector2 BPosition = BalloonBody.Position * 16.0f;
            // Culled when off camera, using half the sprite's source width as the radius.
            if (!GameplayScreen.SceneCamera.OnScreen(BPosition, BalloonDrawReq.sourceRectangle.Value.Width * 0.5f))
                return;

            //draw balloon...
            BalloonOutlineDrawReq.position = BPosition + new Vector2(-50, 50);
            // The outline sits offset by (-50, 50) pixels from the balloon as a faint shadow on
            // layer 5, while the balloon itself draws on layer 4.
            BalloonOutlineDrawReq.rotation = BalloonBody.Rotation;
            DrawingManager.DrawOnLayer(BalloonOutlineDrawReq, 5, DrawingBlendingType.Additive);

            BalloonDrawReq.position = BPosition;
            BalloonDrawReq.rotation = BalloonBody.Rotation;
            DrawingManager.DrawOnLayer(BalloonDrawReq, 4, DrawingBlendingType.Additive);
        }

        public void Deactivate()
        { 
            IsActive = false;
            // Disabling the body takes it out of the simulation until Reset enables it again.
            BalloonBody.Enabled = false;
        }
    }
}
