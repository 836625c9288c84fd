// Stand-in: XNA's system-link networking (Microsoft.Xna.Framework.Net) has no MonoGame counterpart.
// Sessions live within this process: those that Create opens are what Find lists, Join adds a gamer
// to one that is still open and has room, data sent by a gamer reaches the others in order, and the
// host's Dispose ends the session for every member. Each NetworkSession is one machine's view;
// remote gamers are copies of the real ones. Events are raised in Update, as XNA does.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Each of these enums holds only the members this project uses, unlike XNA, whose session
    /// types also include Local, PlayerMatch and Ranked and whose end reasons include Disconnected.
    /// </summary>
    public enum NetworkSessionType { SystemLink }

    public enum SendDataOptions { Reliable, InOrder }

    public enum NetworkSessionEndReason { HostEndedSession }

    public class NetworkSessionProperties
    {
    }

    /// <summary>
    /// XNA's PacketWriter and PacketReader also handle vectors, matrices and quaternions; these
    /// stubs offer only what BinaryWriter and BinaryReader do.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }
    }

    public class NetworkGamer : Gamer
    {
        internal LocalNetworkGamer _real;

        internal NetworkGamer(string gamertag, bool isHost, LocalNetworkGamer real)
            : base(gamertag)
        {
            IsHost = isHost;
            _real = real ?? (LocalNetworkGamer)this;
        }

        public bool IsHost { get; private set; }

        public bool IsLocal
        {
            get { return _real == this; }
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        readonly Queue<KeyValuePair<byte[], LocalNetworkGamer>> _inbox = new Queue<KeyValuePair<byte[], LocalNetworkGamer>>();
        internal readonly NetworkSession _session;

        internal LocalNetworkGamer(string gamertag, bool isHost, NetworkSession session)
            : base(gamertag, isHost, null)
        {
            _session = session;
        }

        public bool IsDataAvailable
        {
            get { return _inbox.Count > 0; }
        }

        /// <summary>Sends what the writer holds to every other gamer, then empties the writer.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            foreach (NetworkGamer gamer in _session.AllGamers)
                if (gamer._real != this)
                    SendData(data, options, gamer, false);
            data.BaseStream.SetLength(0);
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            SendData(data, options, recipient, true);
        }

        /// <summary>
        /// The options are ignored: every packet is queued and arrives in order, whereas XNA may
        /// drop or reorder data sent without Reliable or InOrder.
        /// </summary>
        void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient, bool clear)
        {
            data.Flush();
            recipient._real._inbox.Enqueue(new KeyValuePair<byte[], LocalNetworkGamer>(((MemoryStream)data.BaseStream).ToArray(), this));
            if (clear)
                data.BaseStream.SetLength(0);
        }

        /// <summary>Refills the reader with the oldest packet; sender is that gamer as this machine sees it.</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<byte[], LocalNetworkGamer> packet = _inbox.Dequeue();
            MemoryStream stream = (MemoryStream)data.BaseStream;
            stream.SetLength(0);
            stream.Write(packet.Key, 0, packet.Key.Length);
            stream.Position = 0;
            sender = _session.Find(packet.Value);
            return packet.Key.Length;
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSessionJoinException : Exception
    {
        internal NetworkSessionJoinException(string message)
            : base(message)
        {
        }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        internal NetworkSessionEndedEventArgs(NetworkSessionEndReason reason)
        {
            EndReason = reason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class QualityOfService
    {
        /// <summary>Within one process nothing travels, so the round trip is zero.</summary>
        public TimeSpan AverageRoundtripTime
        {
            get { return TimeSpan.Zero; }
        }
    }

    public class AvailableNetworkSession
    {
        internal readonly List<NetworkSession> _members = new List<NetworkSession>();
        internal int _maxGamers;
        readonly QualityOfService _qos = new QualityOfService();

        public string HostGamertag
        {
            get { return _members[0].Host.Gamertag; }
        }

        public int CurrentGamerCount
        {
            get { return _members[0].AllGamers.Count; }
        }

        public QualityOfService QualityOfService
        {
            get { return _qos; }
        }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list)
            : base(list)
        {
        }
    }

    public class NetworkSession : IDisposable
    {
        static readonly List<AvailableNetworkSession> _open = new List<AvailableNetworkSession>();

        readonly AvailableNetworkSession _shared;
        readonly List<NetworkGamer> _all = new List<NetworkGamer>();
        readonly List<LocalNetworkGamer> _local = new List<LocalNetworkGamer>();
        readonly Queue<Action> _events = new Queue<Action>();

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        NetworkSession(AvailableNetworkSession shared, int maxLocalGamers)
        {
            _shared = shared;
            bool host = shared._members.Count == 0;
            for (int i = 0; i < Math.Min(maxLocalGamers, Gamer.SignedInGamers.Count); i++)
                _local.Add(new LocalNetworkGamer(Gamer.SignedInGamers[i].Gamertag, host && i == 0, this));
            foreach (NetworkSession member in shared._members)
            {
                foreach (LocalNetworkGamer gamer in member._local)
                    Add(gamer);
                foreach (LocalNetworkGamer mine in _local)
                    member.Add(mine);
            }
            foreach (LocalNetworkGamer mine in _local)
                Add(mine);
            shared._members.Add(this);
        }

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            AvailableNetworkSession shared = new AvailableNetworkSession();
            shared._maxGamers = maxGamers;
            _open.Add(shared);
            return new NetworkSession(shared, maxLocalGamers);
        }

        /// <summary>
        /// All three arguments are ignored, so every open session is listed, including full ones
        /// and this machine's own; XNA filters by session type and properties.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties)
        {
            return new AvailableNetworkSessionCollection(_open.ToArray());
        }

        /// <summary>Refuses a session that has ended since it was listed, or that is full.</summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            if (!_open.Contains(availableSession))
                throw new NetworkSessionJoinException("The session has ended.");
            if (availableSession.CurrentGamerCount >= availableSession._maxGamers)
                throw new NetworkSessionJoinException("The session is full.");
            return new NetworkSession(availableSession, 1);
        }

        void Add(LocalNetworkGamer real)
        {
            NetworkGamer gamer = real._session == this ? real : new NetworkGamer(real.Gamertag, real.IsHost, real);
            _all.Add(gamer);
            _events.Enqueue(() => { if (GamerJoined != null) GamerJoined(this, new GamerJoinedEventArgs(gamer)); });
        }

        internal NetworkGamer Find(LocalNetworkGamer real)
        {
            return _all.Find(g => g._real == real);
        }

        public bool IsHost
        {
            get { return Host != null && Host.IsLocal; }
        }

        public NetworkGamer Host
        {
            get { return _all.Find(g => g.IsHost); }
        }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers
        {
            get { return _local.AsReadOnly(); }
        }

        public ReadOnlyCollection<NetworkGamer> AllGamers
        {
            get { return _all.AsReadOnly(); }
        }

        /// <summary>Raises the events queued since the last call.</summary>
        public void Update()
        {
            // Packets reach inboxes at once in SendData, whereas XNA moves data during Update;
            // here Update only raises the queued events.
            while (_events.Count > 0)
                _events.Dequeue()();
        }

        /// <summary>Leaves the session; the host's leaving ends it for all the others.</summary>
        public void Dispose()
        {
            // When a client leaves, the other members drop its gamers without raising a GamerLeft
            // event, which XNA raises.
            _shared._members.Remove(this);
            if (IsHost)
            {
                _open.Remove(_shared);
                foreach (NetworkSession member in _shared._members)
                    member._events.Enqueue(() => { if (member.SessionEnded != null)
                        member.SessionEnded(member, new NetworkSessionEndedEventArgs(NetworkSessionEndReason.HostEndedSession)); });
            }
            else
                foreach (NetworkSession member in _shared._members)
                    member._all.RemoveAll(g => _local.Contains(g._real));
        }
    }
}
