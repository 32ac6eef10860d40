/*
 * Drives the page transport end to end. A real WebSocket client connects to the relay the
 * transport opens and receives a JSON-RPC lobbyState notification carrying the signed-in identity.
 * It then sends joinRoom, which must reach the sound director through the lobby bridge. Further
 * tests check that commands go to the garage bridge when no lobby bridge exists, and how the relay
 * picks its port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Martian;
using Martian.UI;
using Xunit;

public class PageTransportTests : Scene
{
    [Fact]
    public void PageGetsLobbyStateOnConnectAndJoinRoomPlaysItsSound()
    {
        AddGameData(Publisher.CrazyGames);
        AddIdentity("user-1", "token-1", true);
        Add<UiSfxDirector>().joinRoomSfx = Clip("join-room");
        var transport = Add<WebGLPageTransport>();
        Add<LobbyUIBridge>();
        // The relay port is only set once frames have run, so frames are ticked until it appears.
        TickUntil(() => transport.RelayPort != null);

        using var page = new ClientWebSocket();
        page.ConnectAsync(new Uri($"ws://127.0.0.1:{transport.RelayPort}"), CancellationToken.None).Wait();
        var buffer = new byte[4096];
        // The receive is started before ticking because the lobbyState message is only sent while
        // frames run.
        Task<WebSocketReceiveResult> received = page.ReceiveAsync(buffer, CancellationToken.None);
        TickUntil(() => received.IsCompleted);
        Assert.True(received.IsCompleted);
        Assert.Equal("{\"jsonrpc\":\"2.0\",\"method\":\"lobbyState\",\"params\":{\"crazyUserId\":\"user-1\",\"crazyUserToken\":\"token-1\"}}",
            Encoding.UTF8.GetString(buffer, 0, received.Result.Count));

        page.SendAsync(Encoding.UTF8.GetBytes("{\"jsonrpc\":\"2.0\",\"method\":\"joinRoom\"}"),
            WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        // The command is handled during frame ticks rather than inside SendAsync, so the test
        // pumps frames until the sound line shows up.
        TickUntil(() => output.ToString().Contains("PlayOneShot join-room"));
        Assert.Contains("PlayOneShot join-room", output.ToString());
    }

    [Fact]
    public void WithoutLobbyBridgeCommandsReachGarageBridge()
    {
        Add<UiSfxDirector>().tabChangeSfx = Clip("tab-change");
        var transport = Add<WebGLPageTransport>();
        Add<GarageUIBridge>();

        // Messages are fed straight into OnJsMessage without a socket. The garage bridge handles
        // tabChange but logs joinRoom as an unknown command.
        transport.OnJsMessage("{\"jsonrpc\":\"2.0\",\"method\":\"tabChange\"}");
        transport.OnJsMessage("{\"jsonrpc\":\"2.0\",\"method\":\"joinRoom\"}");
        Assert.Contains("PlayOneShot tab-change", output.ToString());
        Assert.Contains("Warning: [GarageUIBridge] unknown page command 'joinRoom'", output.ToString());
    }

    [Fact]
    public void RelayTakesFirstFreePortOfSixteen()
    {
        // Occupying loopback ports 17851 to 17866 leaves TryStart(17851) no free port, so it
        // returns null.
        var taken = new TcpListener[16];
        for (int i = 0; i < taken.Length; ++i)
        {
            taken[i] = new TcpListener(IPAddress.Loopback, 17851 + i);
            taken[i].Start();
        }
        try
        {
            Assert.Null(EditorUiWsRelay.TryStart(17851));
            // Freeing index 5 opens 17851 + 5 = 17856, the first free port in the range.
            taken[5].Stop();
            using var relay = EditorUiWsRelay.TryStart(17851);
            Assert.Equal(17856, relay.Port);
        }
        finally
        {
            // Every listener is stopped even if an assert throws, so the ports are free for later
            // tests.
            foreach (var listener in taken) listener.Stop();
        }
    }
}
