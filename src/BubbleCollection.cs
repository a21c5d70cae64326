using System;
using System.Collections.Generic;

/// <summary>
/// A list of bubbles holding a BlastPool built on the given spark pool.
/// </summary>
internal sealed class BubbleCollection : List<Bubble>
{
    private BlastPool mBlastPool;
    public int Index;

    public BubbleCollection(SparkPool2 sparkPool)
    {
        Index = 0;
        mBlastPool = new BlastPool(sparkPool);
    }
}
