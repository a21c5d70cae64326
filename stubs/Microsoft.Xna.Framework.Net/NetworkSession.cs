// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net sessions, living inside this process: a
// static registry of open sessions that Find searches. Every participant gets its own
// NetworkSession view of a shared AvailableNetworkSession. Begin calls finish at once; events are
// queued and raised by Update.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSession : IDisposable
    {
        static readonly List<AvailableNetworkSession> openSessions = new List<AvailableNetworkSession>();

        readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        readonly Queue<Action> pendingEvents = new Queue<Action>();
        bool disposed;

        // Adds the first signed-in gamer to the shared session; the creator's gamer gets Id 0.
        NetworkSession(AvailableNetworkSession shared)
        {
            Shared = shared;
            LocalGamers = localGamers.AsReadOnly();

            // Only the first signed-in profile joins, whereas XNA adds every signed-in local gamer
            // up to maxLocalGamers.
            LocalNetworkGamer gamer = new LocalNetworkGamer(this, Gamer.SignedInGamers[0].Gamertag, shared.NextId++);

            foreach (NetworkSession other in shared.Views)
            {
                foreach (LocalNetworkGamer existing in other.localGamers)
                {
                    AddGamer(new NetworkGamer(existing.Gamertag, existing.Id));
                }

                other.AddGamer(new NetworkGamer(gamer.Gamertag, gamer.Id));
            }

            localGamers.Add(gamer);
            AddGamer(gamer);
            shared.Views.Add(this);
        }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        internal AvailableNetworkSession Shared { get; }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers { get; }

        public NetworkGamer Host => FindGamer(0);

        public bool IsHost => Host is LocalNetworkGamer;

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            // maxLocalGamers, maxGamers and privateGamerSlots are ignored, so there is no range
            // check and no cap on later joins, unlike XNA, which rejects out-of-range counts and
            // refuses joins to a full session.
            AvailableNetworkSession shared = new AvailableNetworkSession(sessionType, sessionProperties);
            NetworkSession session = new NetworkSession(shared);
            shared.HostGamertag = session.Host.Gamertag;
            openSessions.Add(shared);
            return CompletedAsyncResult.Complete(session, callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession) ((CompletedAsyncResult) result).Result;
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            List<AvailableNetworkSession> found = openSessions.FindAll(
                s => s.Type == sessionType && NetworkSessionProperties.Matches(searchProperties, s.Properties));
            return CompletedAsyncResult.Complete(new AvailableNetworkSessionCollection(found), callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection) ((CompletedAsyncResult) result).Result;
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback,
            object asyncState)
        {
            if (!openSessions.Contains(availableSession))
            {
                // XNA reports a session that is gone with a NetworkSessionJoinException rather
                // than this InvalidOperationException.
                throw new InvalidOperationException("The session is no longer available.");
            }

            return CompletedAsyncResult.Complete(new NetworkSession(availableSession), callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return (NetworkSession) ((CompletedAsyncResult) result).Result;
        }

        // Raises the queued events; stops if a handler disposes the session.
        public void Update()
        {
            while (!disposed && pendingEvents.Count > 0)
            {
                pendingEvents.Dequeue()();
            }
        }

        // The host leaving ends the session for everyone; anyone else leaving is a GamerLeft.
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            Shared.Views.Remove(this);

            bool isHost = IsHost;

            if (isHost)
            {
                openSessions.Remove(Shared);
            }

            foreach (NetworkSession other in Shared.Views)
            {
                if (isHost)
                {
                    other.pendingEvents.Enqueue(
                        () => other.SessionEnded?.Invoke(other, new NetworkSessionEndedEventArgs()));
                    continue;
                }

                foreach (LocalNetworkGamer gamer in localGamers)
                {
                    NetworkGamer left = other.FindGamer(gamer.Id);
                    other.allGamers.Remove(left);
                    other.pendingEvents.Enqueue(() => other.GamerLeft?.Invoke(other, new GamerLeftEventArgs(left)));
                }
            }
        }

        internal NetworkGamer FindGamer(int id)
        {
            return allGamers.Find(g => g.Id == id);
        }

        void AddGamer(NetworkGamer gamer)
        {
            allGamers.Add(gamer);
            pendingEvents.Enqueue(() => GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer)));
        }
    }

    // The state all views of one session share; it is also what Find returns.
    public sealed class AvailableNetworkSession
    {
        internal AvailableNetworkSession(NetworkSessionType type, NetworkSessionProperties properties)
        {
            Type = type;
            Properties = properties;
        }

        public string HostGamertag { get; internal set; }

        internal NetworkSessionType Type { get; }

        internal NetworkSessionProperties Properties { get; }

        internal List<NetworkSession> Views { get; } = new List<NetworkSession>();

        internal int NextId { get; set; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list)
            : base(list)
        {
        }
    }

    public sealed class NetworkSessionProperties
    {
        readonly int?[] values = new int?[8];

        public int? this[int index]
        {
            get => values[index];
            set => values[index] = value;
        }

        // A null filter, or a null slot in it, matches anything.
        internal static bool Matches(NetworkSessionProperties filter, NetworkSessionProperties properties)
        {
            for (int i = 0; filter != null && i < filter.values.Length; i++)
            {
                if (filter.values[i] != null && (properties == null || properties.values[i] != filter.values[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }

    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked
    }

    public sealed class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; }
    }

    public sealed class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; }
    }

    public sealed class NetworkSessionEndedEventArgs : EventArgs
    {
    }
}
