// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net gamers. Every session view holds its own gamer
// objects; the same participant has the same Id in every view. Sending copies the bytes into the
// receive queue of the matching local gamer in each view.
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(string gamertag, int id)
            : base(gamertag)
        {
            Id = id;
        }

        internal int Id { get; }

        public bool IsLocal => this is LocalNetworkGamer;
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        readonly NetworkSession session;
        readonly Queue<KeyValuePair<int, byte[]>> received = new Queue<KeyValuePair<int, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, string gamertag, int id)
            : base(gamertag, id)
        {
            this.session = session;
        }

        public bool IsDataAvailable => received.Count > 0;

        // A null recipient sends to every other gamer in the session. The writer is emptied.
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] bytes = data.TakeData();

            foreach (NetworkSession view in session.Shared.Views)
            {
                foreach (LocalNetworkGamer gamer in view.LocalGamers)
                {
                    if (recipient == null ? gamer.Id != Id : gamer.Id == recipient.Id)
                    {
                        gamer.received.Enqueue(new KeyValuePair<int, byte[]>(Id, (byte[]) bytes.Clone()));
                    }
                }
            }
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<int, byte[]> packet = received.Dequeue();
            data.Load(packet.Value);
            sender = session.FindGamer(packet.Key);
            return packet.Value.Length;
        }

        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }
    }

    public enum SendDataOptions
    {
        Reliable = 1,
        ReliableInOrder = 3
    }
}
