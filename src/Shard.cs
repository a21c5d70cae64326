/*
 * A sensor body that fades in, arms itself once fully visible, and lights a short fuse when
 * touched by a Buggy. After the fuse runs out it explodes and deactivates. The explosion emits a
 * spark from the shared SparkPool2, queries fixtures in a box around the shard, adds explosion and
 * smoke particles and plays a sound. Respawn resets all state so BodyPool can reuse the same body.
 * Positions stay in physics units and are multiplied by 16 for drawing.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework.Graphics;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

using Microsoft.Xna.Framework;

using FarseerPhysics;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;

using FarseerPhysics.Dynamics.Contacts;

using FarseerPhysics.Factories;
#endregion

sealed partial class Shard
{
    public bool IsAlive;
    private Body Body;
    private bool IsFuseLit;
    private float DyingTimer;
    private float LastTickTime;
    private int TileIndex;
    private DrawRequest Request;
    private DrawRequest AlphaRequest;
    private float CollisionAlpha;
    private SparkPool2 Manager;

    public Shard(SparkPool2 manager, Vector2 position)
    {
        Manager = manager;
        // A 2.5 by 1.875 rectangle with density 1, held upright by FixedRotation and unaffected by
        // gravity. As a sensor it reports contacts without pushing other bodies.
        Body = BodyFactory.CreateRectangle(Physics.World, 2.5f, 1.875f, 1.0f, Vector2.Zero);
        Body.BodyType = BodyType.Dynamic;
        Body.Restitution = 0.3f;
        Body.Friction = 0.1f;
        Body.FixedRotation = true;
        Body.IgnoreGravity = true;

        Body.OnCollision += OnCollision;
        // Starts out colliding with Cat6 only; Update widens this to every category on each call.
        Body.CollidesWith = Category.Cat6;
        Body.CollisionCategories = Category.Cat2;
        // UserData points back to the shard so that contact handlers can reach it from a fixture.
        Body.UserData = this;
        Body.IsSensor = true;

        TileIndex = NetworkScoreComponent.DefaultMaterial.GetTileByName("Exit0001").TileIndex;

        Request = new DrawRequest();
        Request.texture = NetworkScoreComponent.DefaultMaterial.Texture;
        Request.pivot = new Vector2(0.5f, 0.5f);
        Request.isPivotRelative = true;
        Request.tint = Color.White;
        Request.scaleRatio = new Vector2(1.0f);

        AlphaRequest = new DrawRequest();
        AlphaRequest.texture = NetworkScoreComponent.DefaultMaterial.Texture;
        AlphaRequest.pivot = new Vector2(0.5f, 0.5f);
        AlphaRequest.isPivotRelative = true;
        AlphaRequest.tint = Color.White;
        AlphaRequest.scaleRatio = new Vector2(1.0f);
        // The overlay uses its own tile, while the main sprite's rectangle is read from TileIndex
        // in Draw.
        AlphaRequest.sourceRectangle = NetworkScoreComponent.DefaultMaterial.GetTileByName("Item0001").SourceRectangle;

        Respawn(position);
    }

    public void Respawn(Vector2 position)
    {
        IsAlive = true;
        CollisionAlpha = 1.0f;
        IsFuseLit = false;
        DyingTimer = 0.3f;
        LastTickTime = 0.0f;

        // The body stays disabled until the fade-in ends, so a shard that is still appearing
        // cannot be touched.
        Body.Enabled = false;

        Body.Position = position;
        Body.Rotation = 0.0f;

        Body.ResetDynamics();
    }

    private bool OnCollision(Fixture f1, Fixture f2, Contact contact)
    {
        // Only a live, fully faded-in shard with an unlit fuse reacts, and only to a Buggy; this
        // is the only contact that returns true.
        if (IsAlive && CollisionAlpha == 0.0f && !IsFuseLit)
        {
            if (f1.Body.UserData is Buggy || f2.Body.UserData is Buggy)
            {
                IsFuseLit = true;
                return true;
            }
        }

        return false;
    }

    private void Explode()
    {
        // QueryState carries the explosion centre to its ReportFixture callback, which the world
        // calls for each fixture in the box.
        QueryState state = new QueryState();
        Manager.Emit(Body.Position);
        state.Position = Body.Position;

        // The box reaches 5 units in each direction from the body, giving 10 by 10.
        Vector2 lower = state.Position - new Vector2(5.0f, 5.0f);
        Vector2 upper = state.Position + new Vector2(5.0f, 5.0f);
        AABB area = new AABB(ref lower, ref upper);
        Physics.World.QueryAABB(state.ReportFixture, ref area);

        ParticleSystem particles = SceneManager.ParticleEffectManager.GetParticleSystem((int)ParticleEffectNames.Explosion);
        for (int index = 0; index < 70; index++)
        {
            particles.AddParticle(new Vector3(Body.Position * 16.0f, 0.0f), Vector3.Zero);
        }

        particles = SceneManager.ParticleEffectManager.GetParticleSystem((int)ParticleEffectNames.ExplosionSmoke);
        for (int index = 0; index < 20; index++)
        {
            particles.AddParticle(new Vector3(Body.Position * 16.0f, 0.0f), Vector3.Zero);
        }

        AudioManager.PlayCue(SoundCategory.SFX, StringTable.Get(-1914063866));
    }

    public void Update(float seconds)
    {
        if (!IsAlive)
        {
            return;
        }

        // Falls from 1 to 0 at 2 per second, so the shard arms half a second after Respawn.
        CollisionAlpha = Math.Max(0.0f, CollisionAlpha - (seconds * 2.0f));

        if (IsFuseLit)
        {
            // Ticks on the first lit update, then whenever the timer has dropped more than 0.1
            // below the last tick. Starting from the 0.3 second fuse, ticks come near 0.3, below
            // 0.2 and below 0.1.
            if (LastTickTime == 0.0f || LastTickTime - DyingTimer > 0.1f)
            {
                LastTickTime = DyingTimer;
                AudioManager.PlayCue(SoundCategory.SFX, StringTable.Get(-1914063831));
            }

            DyingTimer -= seconds;
            if (DyingTimer < 0.0f)
            {
                // Explode reads Body.Position, so it must run before Deactivate disables the body.
                Explode();
                Deactivate();
            }
        }
        else if (CollisionAlpha == 0.0f && !Body.Enabled)
        {
            // Only enable the sensor after
            // it is visable to the user.
            Body.Enabled = true;
        }

        Body.CollidesWith = Category.All;
    }

    public void Draw(float seconds)
    {
        Request.sourceRectangle = NetworkScoreComponent.DefaultMaterial.Tiles[TileIndex].SourceRectangle;

        Vector2 pos = Body.Position * 16.0f;

        // Off-screen shards skip all drawing, using half the tile width as the culling radius.
        if (!GameplayScreen.SceneCamera.OnScreen(pos, Request.sourceRectangle.Value.Width * 0.5f))
        {
            return;
        }

        // The overlay starts invisible, offset by (-50, 50) and at 1.5 scale. It slides onto the
        // shard at full opacity as CollisionAlpha reaches 0.
        AlphaRequest.tint = Color.White * (1.0f - CollisionAlpha);
        AlphaRequest.position = pos + new Vector2(-50.0f * CollisionAlpha, 50.0f * CollisionAlpha);

        AlphaRequest.scaleRatio = new Vector2(1.0f + (CollisionAlpha * 0.5f));

        DrawingManager.DrawOnLayer(AlphaRequest, 5, DrawingBlendingType.NonPremultiplied);

        Request.position = pos;
        Request.scaleRatio = new Vector2(1.0f + (CollisionAlpha * 0.5f));

        if (IsFuseLit)
        {
            Request.tint = Color.Red;
        }
        else
        {
            Request.tint = Color.White;
        }
        DrawingManager.DrawOnLayer(Request, 5, DrawingBlendingType.NonPremultiplied);
    }

    public void Deactivate()
    {
        // The body is disabled rather than removed so that Respawn can reuse it.
        IsAlive = false;
        Body.Enabled = false;
    }

    private sealed partial class QueryState
    {
        public Vector2 Position;
    }
}
