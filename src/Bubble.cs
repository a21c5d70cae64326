/*
 * Sets up a bubble: a physics body that touches nothing, draw requests for its fuse icon and glow,
 * and two smoke emitters. It keeps the shared blast pool it is given. The last constructor step
 * places everything at the given position.
 */
using FarseerPhysics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Avoider;

internal sealed partial class Bubble
{
    public bool IsPopped;
    private Body mBody;
    private BlastPool mBlastPool;
    private float mRowPosition;
    public int Frame;
    public int Variant;
    private int mFuseIconIndex;
    private DrawRequest mFuseDrawRequest;
    private DrawRequest mFuseGlowDrawRequest;
    private PersonalParticleEmittor mBombEmitter;
    private PersonalParticleEmittor mTrailEmitter;

    public Bubble(BlastPool blastPool, Vector2 position)
    {
        mBlastPool = blastPool;
        // A 2.5 by 1.875 rectangle with density 1, created at the origin; the real position is
        // applied at the end of the constructor.
        mBody = BodyFactory.CreateRectangle(Physics.World, 2.5f, 1.875f, 1.0f, Vector2.Zero);
        mBody.BodyType = BodyType.Dynamic;
        mBody.Restitution = 0.3f;
        mBody.Friction = 0.1f;
        mBody.FixedRotation = true;
        mBody.IgnoreGravity = true;
        // No collision categories on either side, and the body is a sensor, so it takes part in no
        // contacts. Fixed rotation and no gravity mean it moves only as code sets it.
        mBody.CollidesWith = Category.None;
        mBody.CollisionCategories = Category.None;
        mBody.IsSensor = true;

        // The fuse tile index is looked up by name once, and the source rectangle below is read
        // through it.
        mFuseIconIndex = NetworkScoreComponent.DefaultMaterial.GetTileByName("Fuse_02").TileIndex;

        mFuseDrawRequest = new DrawRequest();
        mFuseDrawRequest.texture = NetworkScoreComponent.DefaultMaterial.Texture;
        mFuseDrawRequest.pivot = new Vector2( 0.5f);
        mFuseDrawRequest.isPivotRelative = true;
        mFuseDrawRequest.scaleRatio = new Vector2( 1.0f);
        mFuseDrawRequest.sourceRectangle = NetworkScoreComponent.DefaultMaterial.Tiles[mFuseIconIndex].SourceRectangle;
        mFuseDrawRequest.rotation = 0.0f;
        mFuseDrawRequest.tint = Color.White;

        mFuseGlowDrawRequest = new DrawRequest();
        mFuseGlowDrawRequest.texture = NetworkScoreComponent.DefaultMaterial.Texture;
        mFuseGlowDrawRequest.pivot = new Vector2(0.5f);
        mFuseGlowDrawRequest.isPivotRelative = true;
        mFuseGlowDrawRequest.scaleRatio = new Vector2(1.0f);
        mFuseGlowDrawRequest.sourceRectangle = NetworkScoreComponent.DefaultMaterial.GetTileByName("Fuse_02_Glow").SourceRectangle;
        mFuseGlowDrawRequest.rotation = 0.0f;
        // The glow uses white at 20% opacity, while the fuse icon draws at full white.
        mFuseGlowDrawRequest.tint = Color.White * 0.2f;
        
        // Both emitters start at the body position times 16, which is still the origin here
        // because the position is only set after them.
        mBombEmitter = new PersonalParticleEmittor(60, FloodedRenderEngine.SceneManager.ParticleEffectManager.GetParticleSystem((int)ParticleEffectNames.ShipSmoke), mBody.Position * 16.0f, Vector2.Zero, false );
        mTrailEmitter = new PersonalParticleEmittor(60, FloodedRenderEngine.SceneManager.ParticleEffectManager.GetParticleSystem((int)ParticleEffectNames.ShipSmoke), mBody.Position * 16.0f, Vector2.Zero, false);

        // The position is applied last, once the body and both emitters exist.
        SetPosition(position);
    }
}
