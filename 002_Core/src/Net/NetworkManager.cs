/*
 * Wraps an XNA system-link NetworkSession behind a static facade backed by one GameComponent
 * instance, which Initialize creates and registers with the game. Every static member reaches
 * through that instance, so Initialize must run before any of them. A host calls CreateSession,
 * while a client calls SearchSessions and then JoinSession with an index into the list it found,
 * the same list GetSessionProperties reads. Both paths attach the GamerJoined and SessionEnded
 * handlers, which forward to the callbacks set through JoinEvent and EndSessionEvent. Each frame
 * Update sends a fixed test string from local gamers to the host and from the host to everyone,
 * pumps the session, then drains and logs incoming packets.
 */
namespace Core.Net
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Net;

    /// <summary>
    /// Derives from GameComponent so the game calls Update every frame once Initialize adds it to
    /// Game.Components; the constructor is private, so Initialize is the only way to create an
    /// instance.
    /// </summary>
    public class NetworkManager : GameComponent
    {
        /// <summary>
        /// Passed as the local-player limit to Guide.ShowSignIn, NetworkSession.Create and
        /// NetworkSession.Find.
        /// </summary>
        private int m_maxLocalPlayers;
        /// <summary>
        /// Upper bound on gamers in a session, used only when this machine creates the session.
        /// </summary>
        private int m_maxGamers;
        /// <summary>
        /// Receives the exception text from CreateSession or SearchSessions, the no-sessions text,
        /// or the end reason set by SessionEndedEventHandler.
        /// </summary>
        private string m_errorMessage;
        /// <summary>
        /// Null while no session is active; CreateSession or JoinSession set it, EndSession or
        /// SessionEndedEventHandler dispose and clear it, and Update does nothing while it is null.
        /// </summary>
        private NetworkSession m_networkSession;

        /// <summary>
        /// Shared by UpdateLocalGamer and UpdateServer for outgoing packets.
        /// </summary>
        private PacketWriter m_packetWriter = new PacketWriter();
        /// <summary>
        /// Reused for every received packet in both read loops.
        /// </summary>
        private PacketReader m_packetReader = new PacketReader();

        /// <summary>
        /// idxGamer is the gamer's position in AllGamers at join time, tag is its gamertag and
        /// bLocal tells whether it plays on this machine.
        /// </summary>
        public delegate void JoinEventDelegate(int idxGamer, string tag, bool bLocal);
        public delegate void EndSessionDelegate();

        // MESSAGES
        private JoinEventDelegate m_joinedEvent;
        /// <summary>
        /// Each of these fields holds a single callback that its property setter replaces rather
        /// than combines; when a field is null the matching event is ignored.
        /// </summary>
        private EndSessionDelegate m_endSessionEvent;

        /// <summary>
        /// Result of the last SearchSessions; JoinSession and GetSessionProperties index into it,
        /// so their idx refers to this list.
        /// </summary>
        private AvailableNetworkSessionCollection m_availableSessions;

        private NetworkManager(Game game, int maxLocalPlayers, int maxGamers)
            : base(game)
        {
            m_maxLocalPlayers = maxLocalPlayers;
            m_maxGamers = maxGamers;
        }

        static NetworkManager m_singleton;

        /// <summary>
        /// order becomes UpdateOrder, which ranks this component's Update against the other
        /// components of the game.
        /// </summary>
        static public void Initialize(Game game, int order, int maxLocalPlayers, int maxGames)
        {
            m_singleton = new NetworkManager(game, maxLocalPlayers, maxGames);
            m_singleton.UpdateOrder = order;
            game.Components.Add(m_singleton);
        }

        #region SIGNIN
        static public int SignersCount
        {
            // Counts gamers signed in on this machine, independent of any network session.
            get { return Gamer.SignedInGamers.Count; }
        }

        /// <summary>
        /// Returns null when the sign-in guide opened, or the exception message when it could not,
        /// so callers test for null instead of catching.
        /// </summary>
        static public string ShowSigners(bool bOnlyOnline)
        {
            try
            {
                Guide.ShowSignIn(m_singleton.m_maxLocalPlayers, bOnlyOnline);
                return null;
            }
            catch (Exception error)
            {
                return error.Message;
            }
        }

        static public string GetGamerTag(int idx)
        {
            // An index at or beyond the signed-in count yields null instead of throwing.
            if (idx < Gamer.SignedInGamers.Count)
                return Gamer.SignedInGamers[idx].Gamertag;
            return null;
        }

        static public GamerProfile GetGamerProfile(int idx)
        {
            // Same bounds rule as GetGamerTag, returning the profile object instead of the tag.
            if (idx < Gamer.SignedInGamers.Count)
                return Gamer.SignedInGamers[idx].GetProfile();
            return null;
        }
        #endregion

        #region CREATE & JOIN & DESTROY SESSION
        // ---------------------------------------------------------------------
        /// <summary>
        /// Crea una sesion P2P para la máquina servidor
        /// - sin ningun propiedad adicional 
        /// </summary>
        static public bool CreateSession()
        {
            System.Console.WriteLine("CreateSession...");
            try
            {
                // SystemLink limits the session to the local network, and the machine that creates
                // it becomes the host.
                m_singleton.m_networkSession = NetworkSession.Create(NetworkSessionType.SystemLink,
                    m_singleton.m_maxLocalPlayers, m_singleton.m_maxGamers);
                // Hooked right after creation so join and end events of this new session reach the
                // registered callbacks.
                m_singleton.HookSessionEvents();
                return true;
            }
            catch (Exception error)
            {
                m_singleton.m_errorMessage = error.Message;
            }
            return false;
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// Busca sesions funcionando en la red local. 
        /// Devuelve el numero de sesiones encontradas
        /// </summary>
        static public int SearchSessions()
        {
            System.Console.WriteLine("JoinSession...");
            try
            {
                // Find runs synchronously; the null third argument applies no session-property
                // filter.
                m_singleton.m_availableSessions = NetworkSession.Find(NetworkSessionType.SystemLink,
                    m_singleton.m_maxLocalPlayers, null);
                if (m_singleton.m_availableSessions != null)
                {
                    // Zero results record a message and return 0, the same value returned after an
                    // exception, so 0 alone does not tell the two cases apart.
                    if (m_singleton.m_availableSessions.Count == 0)
                    {
                        m_singleton.m_errorMessage = "No network sessions found.";
                        return 0;
                    }
                    return m_singleton.m_availableSessions.Count;
                }
            }
            catch (Exception error)
            {
                m_singleton.m_errorMessage = error.Message;
            }
            return 0;
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// Une el cliente a la sesión
        /// </summary>
        static public bool JoinSession(int idx)
        {
            // Requires a prior SearchSessions; with no list or an idx past its end nothing is
            // joined and false is returned, and unlike CreateSession any exception from Join
            // reaches the caller.
            if (m_singleton.m_availableSessions != null &&
                m_singleton.m_availableSessions.Count > idx)
            {
                m_singleton.m_networkSession = NetworkSession.Join(m_singleton.m_availableSessions[idx]);
                m_singleton.HookSessionEvents();
                return true;
            }
            return false;
        }

        // ---------------------------------------------------------------------
        static public bool GetSessionProperties(int idx, out string host, out int lag, out int gamers)
        {
            if (m_singleton.m_availableSessions != null &&
                m_singleton.m_availableSessions.Count > idx)
            {
                host = m_singleton.m_availableSessions[idx].HostGamertag;
                // The round-trip average is truncated to whole milliseconds, e.g. 37.8 ms becomes
                // 37.
                lag = (int)m_singleton.m_availableSessions[idx].QualityOfService.AverageRoundtripTime.TotalMilliseconds;
                gamers = m_singleton.m_availableSessions[idx].CurrentGamerCount;
                return true;
            }
            // Out parameters must be assigned on every path, so a bad index yields null, 0 and 0
            // alongside false.
            host = null;
            lag = 0;
            gamers = 0;
            return false;
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Destruye una sesion
        /// </summary>
        static public void EndSession()
        {
            System.Console.WriteLine("*** NetworkManager::EndSession");
            // Does nothing when no session exists; once cleared, Update stops all network work.
            if (m_singleton.m_networkSession != null)
            {
                m_singleton.m_networkSession.Dispose();
                m_singleton.m_networkSession = null;
            }
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// Evento de union a la sesion
        /// </summary>
        static public JoinEventDelegate JoinEvent
        {
            set
            {
                // Write-only; assigning null stops join notifications.
                m_singleton.m_joinedEvent = value;
            }
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// Evento de fin de sesion
        /// </summary>
        static public EndSessionDelegate EndSessionEvent
        {
            set
            {
                m_singleton.m_endSessionEvent = value;
            }
        }
        #endregion

        // ---------------------------------------------------------------------
        /// <summary>
        /// La sesion activa en la máquina es SERVER
        /// </summary>
        static public bool HaveServerSession()
        {
            // True only when a session exists and this machine hosts it.
            if (m_singleton.m_networkSession != null && m_singleton.m_networkSession.IsHost)
                return true;
            return false;
        }
        static public bool HaveJoinSession()
        {
            // Complement of HaveServerSession while a session exists; both return false when there
            // is none.
            if (m_singleton.m_networkSession != null && !m_singleton.m_networkSession.IsHost)
                return true;
            return false;
        }
        
        // ---------------------------------------------------------------------
        /// <summary>
        /// Manda el buffer
        /// </summary>
        static public void Send(PacketWriter sendIt)
        {
            // Sends the caller's packet once per local gamer, in order, to every gamer in the
            // session; there is no null check, so an active session is required.
            foreach (LocalNetworkGamer localGamer in m_singleton.m_networkSession.LocalGamers)
            {
                localGamer.SendData(sendIt, SendDataOptions.InOrder);
            }
        }

        #region UPDATE
        public override void Update(GameTime time)
        {
            if (m_networkSession != null)
            {
                // Each local gamer first queues the test string for the host.
                foreach (LocalNetworkGamer localGamer in m_networkSession.LocalGamers)
                {
                    UpdateLocalGamer(localGamer);
                }

                // Only the host broadcasts to all gamers.
                if (m_networkSession.IsHost)
                {
                    UpdateServer();
                }

                // Session.Update performs the network I/O and may raise GamerJoined and
                // SessionEnded; the SessionEnded handler disposes and nulls m_networkSession,
                // which is why the null check follows before gamers are read again.
                m_networkSession.Update();

                if (m_networkSession == null)
                    return;

                foreach (LocalNetworkGamer localGamer in m_networkSession.LocalGamers)
                {
                    // Local gamers on the host read client packets, all others read packets from
                    // the host.
                    if (localGamer.IsHost)
                    {
                        ServerReadInputFromClients(localGamer);
                    }
                    else
                    {
                        ClientReadGameStateFromServer(localGamer);
                    }
                }

            }
        }
        #endregion

        // ---------------------------------------------------------------------
        void UpdateLocalGamer(LocalNetworkGamer gamer)
        {
            // Each packet carries one string, matching the single ReadString per packet in the
            // read loops.
            m_packetWriter.Write("Escribiendo una cadena desde local hacia el server");
            // Passing Host as the recipient sends the packet only to the host machine.
            gamer.SendData(m_packetWriter, SendDataOptions.InOrder, m_networkSession.Host);
        }

        void UpdateServer()
        {
            m_packetWriter.Write("Enviando una cadena desde el server a los clientes");
            // The cast holds only when the host is local, which is why Update calls this only when
            // IsHost is true.
            LocalNetworkGamer gamer = (LocalNetworkGamer)m_networkSession.Host;
            
            // Send the combined data to all remote gamers
            gamer.SendData(m_packetWriter, SendDataOptions.Reliable);
        }

        // ---------------------------------------------------------------------
        void ServerReadInputFromClients(LocalNetworkGamer gamer)
        {
            // Keep reading until we have read all packets that are available
            while (gamer.IsDataAvailable)
            {
                // Read a single packet from the network
                NetworkGamer sender;
                // ReceiveData fills the shared reader with the next packet and reports its sender;
                // looping until IsDataAvailable is false leaves no packet waiting for the next
                // frame.
                gamer.ReceiveData(m_packetReader, out sender);
                
                // el server leyendo un mensaje de un cliente
                string recv_message = m_packetReader.ReadString();

                // Log to debug
                Console.WriteLine("* Server leido={0} de {1}", recv_message, sender.Gamertag);
            }
        }

        /// <summary>
        /// Same drain loop as ServerReadInputFromClients, but only the message is logged, not the
        /// sender.
        /// </summary>
        void ClientReadGameStateFromServer(LocalNetworkGamer gamer)
        {
            // Keep reading until we have read all packets that are available
            while (gamer.IsDataAvailable)
            {
                // Read a single packet from the network
                NetworkGamer sender;
                gamer.ReceiveData(m_packetReader, out sender);

                // el client leyendo un mensaje del server
                string recv_message = m_packetReader.ReadString();

                // Log to debug
                Console.WriteLine("* Client leido={0}", recv_message);
            }
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// Inserta los metodos de escuche de eventos de red
        /// </summary>
        void HookSessionEvents()
        {
            // Each call adds handlers to the current session object; CreateSession and JoinSession
            // call it once per new session.
            m_networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(GamerJoinedEventHandler);
            m_networkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(SessionEndedEventHandler);
        }

        void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            // idx is the gamer's position in AllGamers when the event fires, so later joins and
            // leaves can change which gamer that index points to.
            int idx = m_networkSession.AllGamers.IndexOf(e.Gamer);
            if (m_joinedEvent != null)
                m_joinedEvent(idx, e.Gamer.Gamertag, e.Gamer.IsLocal);
        }
        // ---------------------------------------------------------------------
        void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            // The end reason's name is kept as the error text before the session is released.
            m_errorMessage = e.EndReason.ToString();

            // Disposed and cleared before the callback runs, so code in m_endSessionEvent already
            // sees no active session, e.g. HaveServerSession returns false.
            m_networkSession.Dispose();
            m_networkSession = null;
            if (m_endSessionEvent != null)
                m_endSessionEvent();
        }
    }
}
