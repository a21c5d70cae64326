using System;
using System.Collections.Generic;
using Avoider;
using Microsoft.Xna.Framework;

/// <summary>
/// A list of bubbles holding a BlastPool built on the given spark pool. ActiveCount counts the
/// bubbles that have not popped.
/// </summary>
internal sealed class BubbleCollection : List<Bubble>
{
    private BlastPool mBlastPool;
    public int ActiveCount;

    public BubbleCollection(SparkPool2 sparkPool)
    {
        ActiveCount = 0;
        mBlastPool = new BlastPool(sparkPool);
    }

    /// <summary>
    /// Adds one more bubble at a pixel position.
    /// </summary>
    public void Spawn(Vector2 position)
    {
        Add(new Bubble(mBlastPool, position));
    }

    public void Update(float elapsed)
    {
        ActiveCount = 0;

        foreach (Bubble bubble in this)
        {
            bubble.Update(elapsed);

            if (!bubble.IsPopped)
            {
                ActiveCount++;
            }
        }

        mBlastPool.Update(elapsed);
    }

    public void Draw(float elapsed)
    {
        foreach (Bubble bubble in this)
        {
            bubble.Draw(elapsed);
        }

        mBlastPool.Draw(elapsed);
    }
}
