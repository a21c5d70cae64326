// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net PacketReader and PacketWriter: binary
// readers/writers over a MemoryStream.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        // Replaces the contents with a received packet and rewinds.
        internal void Load(byte[] data)
        {
            MemoryStream stream = (MemoryStream) BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    public sealed class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        // Returns what was written and empties the writer, as sending does.
        internal byte[] TakeData()
        {
            MemoryStream stream = (MemoryStream) BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }
}
