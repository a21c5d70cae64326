/*
 * Recycles Spark2 objects: Emit reuses the first inactive spark or appends a new one, and Update
 * advances only active sparks. Draw shares one DrawRequest, rewriting its tint and position for
 * each spark just before each draw call, so outside Draw the request only holds the last spark's
 * values.
 */
using System.Collections.Generic;

using FloodedRenderEngine.Drawing;
using FloodedRenderEngine;

using Microsoft.Xna.Framework;

/// <summary>
/// Pool of sparks that share one draw request.
/// </summary>
sealed class SparkPool2 : List<Spark2>
{
    private DrawRequest mRequest;

    public SparkPool2()
    {
        mRequest = new DrawRequest();
        mRequest.texture = NetworkScoreComponent.DefaultMaterial.Texture;
        mRequest.pivot = new Vector2(0.5f);
        mRequest.isPivotRelative = true;
        mRequest.scaleRatio = new Vector2(0.8f);
        // Every spark draws the same tile at 0.8 scale, centred on its position.
        mRequest.sourceRectangle = NetworkScoreComponent.DefaultMaterial.GetTileByName(StringTable.Get(-1914063910)).SourceRectangle;
        mRequest.rotation = 0.0f;
        mRequest.tint = Color.White;
    }

    public void Emit(Vector2 position)
    {
        foreach (Spark2 spark in this)
        {
            if (!spark.IsActive)
            {
                spark.Activate(position);
                return;
            }
        }

        Add(new Spark2(position));
    }

    public void Update(float seconds)
    {
        foreach (Spark2 spark in this)
        {
            if (spark.IsActive)
            {
                spark.Advance(seconds);
            }
        }
    }

    public void Draw(float seconds)
    {
        foreach (Spark2 spark in this)
        {
            // Sparks are culled using half the tile width and drawn on layer 6, one above the
            // layer 5 used by Shard.
            if (spark.IsActive && GameplayScreen.SceneCamera.OnScreen(spark.Position, mRequest.sourceRectangle.Value.Width * 0.5f))
            {
                mRequest.tint = spark.Tint;
                mRequest.position = spark.Position;
                DrawingManager.DrawOnLayer(mRequest, 6, DrawingBlendingType.NonPremultiplied);
            }
        }
    }
}
