using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Martian.UI
{
    /// <summary>
    /// Loopback WebSocket relay between the game and the pages that preview its UI: text messages
    /// from pages queue in <see cref="Incoming"/>, and <see cref="Broadcast"/> sends to every page.
    /// </summary>
    public sealed class EditorUiWsRelay : IDisposable
    {
        const int PortRange = 16;
        const string HandshakeGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        readonly TcpListener _listener;
        readonly List<WebSocket> _clients = new List<WebSocket>();
        int _clientConnected;
        volatile bool _disposed;

        EditorUiWsRelay(TcpListener listener, int port)
        {
            _listener = listener;
            Port = port;
            // A background thread does not keep the process alive on exit.
            new Thread(AcceptLoop) { IsBackground = true, Name = "EditorUiWsRelay" }.Start();
        }

        public int Port { get; }

        public ConcurrentQueue<string> Incoming { get; } = new ConcurrentQueue<string>();

        /// <summary>Listens on the first free port of firstPort..firstPort+15; null when all are taken.</summary>
        public static EditorUiWsRelay TryStart(int firstPort)
        {
            for (int port = firstPort; port < firstPort + PortRange; ++port)
            {
                try
                {
                    var listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    return new EditorUiWsRelay(listener, port);
                }
                catch (SocketException)
                {
                    // Try the next port.
                }
            }
            return null;
        }

        /// <summary>True once after each new page connection.</summary>
        public bool TakeClientConnected() => Interlocked.Exchange(ref _clientConnected, 0) == 1;

        public void Broadcast(string text)
        {
            var bytes = new ArraySegment<byte>(Encoding.UTF8.GetBytes(text));
            WebSocket[] clients;
            lock (_clients) clients = _clients.ToArray();
            foreach (var ws in clients)
            {
                // A page that went away is dropped by its own receive loop.
                try { ws.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).Wait(); }
                catch { }
            }
        }

        void AcceptLoop()
        {
            while (!_disposed)
            {
                try
                {
                    var client = _listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
                catch
                {
                    // Dispose stops the listener, which ends the loop.
                    if (!_disposed) Thread.Sleep(100);
                }
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                WebSocket ws = null;
                try
                {
                    var stream = client.GetStream();
                    string key = ReadHandshakeKey(stream);
                    if (key == null) return;
                    string accept = Convert.ToBase64String(
                        SHA1.HashData(Encoding.ASCII.GetBytes(key + HandshakeGuid)));
                    byte[] head = Encoding.ASCII.GetBytes(
                        "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                        "Sec-WebSocket-Accept: " + accept + "\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    ws = WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
                    lock (_clients) _clients.Add(ws);
                    // Raised after the page is in the list, so the state re-published for it reaches it.
                    Interlocked.Exchange(ref _clientConnected, 1);
                    ReceiveLoop(ws);
                }
                catch
                {
                }
                finally
                {
                    if (ws != null) lock (_clients) _clients.Remove(ws);
                    ws?.Dispose();
                }
            }
        }

        void ReceiveLoop(WebSocket ws)
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            while (!_disposed)
            {
                var result = ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait();
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage) continue;
                if (result.MessageType == WebSocketMessageType.Text)
                    Incoming.Enqueue(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                message.SetLength(0);
            }
        }

        /// <summary>Reads the HTTP upgrade request; its Sec-WebSocket-Key, or null when it has none.</summary>
        static string ReadHandshakeKey(NetworkStream stream)
        {
            // Read a byte at a time, so nothing after the request's blank line is consumed.
            var request = new StringBuilder();
            while (request.Length < 8192 && !request.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                request.Append((char)b);
            }
            foreach (string line in request.ToString().Split("\r\n"))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim().Equals("Sec-WebSocket-Key", StringComparison.OrdinalIgnoreCase))
                    return line.Substring(colon + 1).Trim();
            }
            return null;
        }

        /// <summary>Stops listening and closes every page's connection.</summary>
        public void Dispose()
        {
            _disposed = true;
            try { _listener.Stop(); } catch { }
            lock (_clients)
                foreach (var ws in _clients) ws.Abort();
        }
    }
}
