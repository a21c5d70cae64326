// Stand-in for the game maker's FloodedData library: the tile set description that the
// ContentManager loads from an .xnb through MonoGame's reflective reader.
using System.Collections.Generic;

namespace FloodedData
{
    public class TileSet
    {
        public string MaterialName;
        public List<TileInfo> Tiles = new List<TileInfo>();
    }

    public class TileInfo
    {
        public string TileName;
        public int X;
        public int Y;
        public int W;
        public int H;
        public string AnimationProperties;
    }
}
