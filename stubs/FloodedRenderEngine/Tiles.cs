// Stand-in for the game maker's FloodedRenderEngine tile classes: materials cut into named tiles,
// and tile grids that queue their visible tiles through DrawingManager.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems.TileGridClasses;
using FloodedRenderEngine.TileEngine;

namespace FloodedRenderEngine
{
    public class Material
    {
        public string Name;
        public Texture2D Texture;
        public List<MaterialTile> Tiles = new List<MaterialTile>();

        public MaterialTile GetTileByName(string name)
        {
            return Tiles.Find(t => t.TileName == name)
                ?? throw new KeyNotFoundException("Material '" + Name + "' has no tile named '" + name + "'.");
        }
    }
}

namespace FloodedRenderEngine.TileEngine
{
    /// <summary>One grid cell; Index is the material tile index, negative for an empty cell.</summary>
    public struct Tile
    {
        public int Index;
    }
}

namespace FloodedRenderEngine.SceneItems.TileGridClasses
{
    /// <summary>AnimationProperties is kept as given; tiles are not animated.</summary>
    public class MaterialTile
    {
        public string TileName;
        public string AnimationProperties;
        public int TileIndex;
        public Rectangle SourceRectangle;

        public bool IsAnimated
        {
            get { return !string.IsNullOrEmpty(AnimationProperties); }
        }

        public void Initialize(Material material, Rectangle sourceRectangle, int tileIndex)
        {
            SourceRectangle = sourceRectangle;
            TileIndex = tileIndex;
        }
    }

    /// <summary>Tiles[column][row].</summary>
    public class TileLayer
    {
        public Tile[][] Tiles;
        public TileGrid Parent;
        public bool Visible;
        public string Name;

        public TileLayer(int cols, int rows)
        {
            Tiles = new Tile[cols][];
            for (int x = 0; x < cols; x++)
            {
                Tiles[x] = new Tile[rows];
            }
        }
    }
}

namespace FloodedRenderEngine.SceneItems
{
    public class TileGrid
    {
        public string Name;
        public Material Material;
        public Vector2 Position;
        public int Layer;
        public int TileRows;
        public int TileCols;
        public Point TileSize;
        public List<TileLayer> TileLayers = new List<TileLayer>();

        public void Update(float elapsedSeconds)
        {
        }

        /// <summary>Queues the tiles of visible layers that the active camera sees, on Layer.</summary>
        public void Draw(float elapsedSeconds)
        {
            Camera camera = DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera];
            Vector2 halfTile = new Vector2(TileSize.X, TileSize.Y) * 0.5f;
            float radius = Math.Max(TileSize.X, TileSize.Y);
            DrawRequest request = new DrawRequest { texture = Material.Texture, tint = Color.White, scaleRatio = Vector2.One };

            foreach (TileLayer tileLayer in TileLayers)
            {
                if (!tileLayer.Visible)
                {
                    continue;
                }
                for (int x = 0; x < TileCols; x++)
                {
                    for (int y = 0; y < TileRows; y++)
                    {
                        int index = tileLayer.Tiles[x][y].Index;
                        request.position = Position + new Vector2(x * TileSize.X, y * TileSize.Y);
                        if (index < 0 || !camera.OnScreen(request.position + halfTile, radius))
                        {
                            continue;
                        }
                        request.sourceRectangle = Material.Tiles[index].SourceRectangle;
                        DrawingManager.DrawOnLayer(request, Layer, DrawingBlendingType.AlphaBlend);
                    }
                }
            }
        }
    }
}
