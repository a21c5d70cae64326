using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace BombAvoiderData
{
    /// <summary>
    /// A level as GameplayScreen loads it through the ContentManager: the tile materials, the tile
    /// layers, the collision rectangles and the spawn points. Sizes and positions are in pixels,
    /// MapDimensions in tiles.
    /// </summary>
    public sealed class Map
    {
        public Point MapDimensions;
        public Point TileSize;
        public List<MaterialInfo> Materials = new List<MaterialInfo>();
        public List<LayerInfo> Layers = new List<LayerInfo>();
        public List<CollisionRectangleObject> CollisionRectangleObjects = new List<CollisionRectangleObject>();
        public List<SpawnMapPosition> SpawnMapPositions = new List<SpawnMapPosition>();

        /// <summary>
        /// The lists are copied, so a run that changes them leaves the loaded map as it was.
        /// </summary>
        public object Clone()
        {
            Map copy = (Map)MemberwiseClone();
            copy.Materials = new List<MaterialInfo>(Materials);
            copy.Layers = new List<LayerInfo>(Layers);
            copy.CollisionRectangleObjects = new List<CollisionRectangleObject>(CollisionRectangleObjects);
            copy.SpawnMapPositions = new List<SpawnMapPosition>(SpawnMapPositions);
            return copy;
        }
    }

    /// <summary>
    /// A material's texture and its tile set, both under the maps' content folder.
    /// </summary>
    public sealed class MaterialInfo
    {
        public string TextureFileName;
        public string MaterialDefinitionFilename;
    }

    /// <summary>
    /// One tile layer. LayerData holds a tile index for each cell, row by row.
    /// </summary>
    public sealed class LayerInfo
    {
        public string LayerName;
        public string MaterialName;
        public Vector2 Displacement;
        public float Zindex;
        public int[] LayerData;
    }

    public sealed class CollisionRectangleObject
    {
        public Rectangle CollisionRectangle;
    }

    public sealed class SpawnMapPosition
    {
        public Vector2 MapPosition;
    }
}
