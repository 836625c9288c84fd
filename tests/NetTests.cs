/*
 * Drives NetworkManager through a full system-link round trip: first it hosts a session that a
 * second session joins, then it joins a session the test hosts. The test checks the join and end
 * callbacks and the one string each side sends. Only Initialize goes through the fixture's Run.
 * Everything after that calls the static manager and its component's Update directly on the test
 * thread, and each callback is checked after an Update.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Core.Tests
{
    [Collection("Graphics")]
    public class NetTests
    {
        readonly GraphicsFixture _gfx;

        public NetTests(GraphicsFixture gfx)
        {
            _gfx = gfx;
        }

        [Fact]
        public void SessionCreateSearchJoinSendAndEnd()
        {
            _gfx.Run(() => NetworkManager.Initialize(_gfx.Game, 0, 1, 4));
            // The test takes the last NetworkManager among the game's components and calls its
            // Update by hand.
            NetworkManager mgr = _gfx.Game.Components.OfType<NetworkManager>().Last();
            Assert.Equal(1, NetworkManager.SignersCount);
            Assert.Null(NetworkManager.ShowSigners(false));
            Assert.NotNull(NetworkManager.GetGamerTag(0));
            Assert.Null(NetworkManager.GetGamerTag(1));

            // The manager hosts; a second machine joins and hears the host's string.
            List<string> joined = new List<string>();
            // The callback records each join as index and local flag, so the order and locality of
            // joins can be compared as strings.
            NetworkManager.JoinEvent = (idx, tag, local) => joined.Add(idx + ":" + local);
            Assert.True(NetworkManager.CreateSession());
            Assert.True(NetworkManager.HaveServerSession());
            NetworkSession peer = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null)[0]);
            // The join callbacks land on this Update: the host's own gamer as 0:True, then the
            // joined peer as 1:False.
            mgr.Update(new GameTime());
            Assert.Equal(new[] { "0:True", "1:False" }, joined);
            // One reader is reused for both receives; each ReceiveData call fills it and sets
            // sender.
            PacketReader reader = new PacketReader();
            NetworkGamer sender;
            peer.LocalGamers[0].ReceiveData(reader, out sender);
            Assert.Equal("Enviando una cadena desde el server a los clientes", reader.ReadString());
            Assert.True(sender.IsHost);
            NetworkManager.EndSession();
            Assert.False(NetworkManager.HaveServerSession());

            // The manager joins another host, sends to it, and hears the end when the host leaves.
            NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 2);
            // The test's host, created just above with 1 local and at most 2 gamers, is the one
            // session found; once the manager joins, it is full.
            Assert.Equal(1, NetworkManager.SearchSessions());
            string hostTag;
            int lag, gamers;
            Assert.True(NetworkManager.GetSessionProperties(0, out hostTag, out lag, out gamers));
            Assert.Equal(1, gamers);
            Assert.True(NetworkManager.JoinSession(0));
            Assert.True(NetworkManager.HaveJoinSession());
            bool ended = false;
            NetworkManager.EndSessionEvent = () => ended = true;
            mgr.Update(new GameTime());
            Assert.Equal(2, host.AllGamers.Count);
            // A session for two takes no third gamer.
            Assert.Throws<NetworkSessionJoinException>(() => NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null)[0]));
            host.LocalGamers[0].ReceiveData(reader, out sender);
            Assert.Equal("Escribiendo una cadena desde local hacia el server", reader.ReadString());
            host.Dispose();
            // The host's disposal reaches the manager on this Update, which fires EndSessionEvent
            // and drops the joined session.
            mgr.Update(new GameTime());
            Assert.True(ended);
            Assert.False(NetworkManager.HaveJoinSession());
            // The listing of the ended session is refused too.
            Assert.Throws<NetworkSessionJoinException>(() => NetworkManager.JoinSession(0));
            Assert.False(NetworkManager.HaveServerSession());
        }
    }
}
