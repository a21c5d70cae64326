using System;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;

internal sealed partial class Bubble
{
    /// <summary>
    /// Bombs close in at 6 units (96 pixels) a second; one that comes within 3 units of the buggy
    /// pops. Bombs still live when a wave counts down are added to the target.
    /// </summary>
    private const float Speed = 6.0f;
    private const float PopDistance = 3.0f;
    /// <summary>
    /// A pop hurts the buggy up to 5 units away, by up to 40 health.
    /// </summary>
    private const float DamageDistance = 5.0f;
    private const float Damage = 40.0f;

    /// <summary>
    /// Takes a pixel position; the body sits in physics units, 16 pixels to the unit.
    /// </summary>
    public void SetPosition(Vector2 position)
    {
        mBody.Position = position / 16.0f;
        mBombEmitter.Position = position;
        mTrailEmitter.Position = position;
    }

    /// <summary>
    /// Brings the bomb back, live, at a pixel position.
    /// </summary>
    public void Respawn(Vector2 position)
    {
        IsPopped = false;
        Frame = 0;
        SetPosition(position);
        mBody.Enabled = true;
        mBody.ResetDynamics();
        mBombEmitter.Resume();
        mTrailEmitter.Resume();
    }

    public void Update(float elapsed)
    {
        if (IsPopped)
        {
            return;
        }

        Frame++;

        Vector2 toPlayer = GameplayScreen.Player.GetPixelPosition() / 16.0f - mBody.Position;
        float distance = toPlayer.Length();

        if (distance > 0.0f)
        {
            mBody.LinearVelocity = toPlayer / distance * Speed;
        }

        mBombEmitter.Position = mBody.Position * 16.0f;
        mBombEmitter.Update(elapsed);
        mTrailEmitter.Position = mBody.Position * 16.0f;
        mTrailEmitter.Velocity = -mBody.LinearVelocity * 16.0f;
        mTrailEmitter.Update(elapsed);

        if (distance < PopDistance && GameplayScreen.Player.IsActive)
        {
            Pop(toPlayer, distance);
        }
    }

    /// <summary>
    /// The bomb becomes a Blast where it stands; a buggy in range loses health, more the closer it
    /// is.
    /// </summary>
    private void Pop(Vector2 toPlayer, float distance)
    {
        IsPopped = true;
        mBlastPool.Spawn(mBody.Position, 0.0f);

        if (distance < DamageDistance)
        {
            float strength = Damage * (1.0f - distance / DamageDistance * 0.5f);
            GameplayScreen.Player.ApplyImpact(distance > 0.0f ? toPlayer / distance * strength : new Vector2(strength));
        }

        mBody.Enabled = false;
        mBombEmitter.Stop();
        mTrailEmitter.Stop();
    }

    public void Draw(float elapsed)
    {
        if (IsPopped)
        {
            return;
        }

        Vector2 position = mBody.Position * 16.0f;

        if (!GameplayScreen.SceneCamera.OnScreen(position, mFuseDrawRequest.sourceRectangle.Value.Width * 0.5f))
        {
            return;
        }

        // The glow pulses with the frame count.
        mFuseGlowDrawRequest.position = position;
        mFuseGlowDrawRequest.scaleRatio = new Vector2(1.0f + 0.25f * (float)Math.Abs(Math.Sin(Frame * 0.1f)));
        DrawingManager.DrawOnLayer(mFuseGlowDrawRequest, 5, DrawingBlendingType.Additive);

        mFuseDrawRequest.position = position;
        DrawingManager.DrawOnLayer(mFuseDrawRequest, 5, DrawingBlendingType.AlphaBlend);
    }
}
