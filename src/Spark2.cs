/*
 * A fading point sprite. Activate turns a physics position into pixels by multiplying by 16.
 * Advance then fades alpha in at 6 per second for five seconds, and afterwards fades it out at 1
 * per second until it reaches 0 and the spark goes inactive. Tint carries alpha times 0.8 for
 * drawing.
 */
using System;

using Microsoft.Xna.Framework;

sealed class Spark2
{
    public bool IsActive;
    public Vector2 Position;
    public Color Tint;
    private float mLifeTime;
    private float mAlpha;

    public Spark2(Vector2 position)
    {
        Activate(position);
    }

    /// <summary>
    /// Starts the spark at a position given in meters.
    /// </summary>
    public void Activate(Vector2 position)
    {
        IsActive = true;
        Position = position * 16.0f;
        mAlpha = 0.0f;
        mLifeTime = 5.0f;
    }

    public void Advance(float seconds)
    {
        if (mLifeTime < 0.0f)
        {
            mAlpha = Math.Max(0.0f, mAlpha - seconds);
            if (mAlpha == 0.0f)
            {
                IsActive = false;
            }
        }
        else
        {
            mAlpha = Math.Min(1.0f, mAlpha + seconds * 6.0f);
        }

        mLifeTime -= seconds;
        Tint = Color.White * 0.8f * mAlpha;
    }
}
