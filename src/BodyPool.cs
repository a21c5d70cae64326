/*
 * Keeps a growing list of shards and reuses a dead one on each Spawn, so the list only gets longer
 * when every shard is alive. Update and Draw pass over dead shards, and every shard shares the
 * SparkPool2 given to the constructor.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

/// <summary>
/// Pool of shards that reuses inactive ones before creating new ones.
/// </summary>
sealed class BodyPool : List<Shard>
{
    private SparkPool2 mSparks;

    public BodyPool(SparkPool2 manager)
    {
        mSparks = manager;
    }

    public void Spawn(Vector2 position)
    {
        // The first dead shard found is reused, so earlier slots in the list are refilled first.
        foreach (Shard shard in this)
        {
            if (!shard.IsAlive)
            {
                shard.Respawn(position);
                return;
            }
        }

        // Create a new shard
        Add(new Shard(mSparks, position));
    }

    public void Update(float seconds)
    {
        foreach (Shard shard in this)
        {
            if (shard.IsAlive)
            {
                shard.Update(seconds);
            }
        }
    }

    public void Draw(float seconds)
    {
        foreach (Shard shard in this)
        {
            if (shard.IsAlive)
            {
                shard.Draw(seconds);
            }
        }
    }
}
