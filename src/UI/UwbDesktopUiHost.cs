/*
 * Hosts the React UI on desktop builds. After the first scene loads, Bootstrap creates a
 * persistent host object. Its coroutine waits for WebGLPageTransport to expose a relay port,
 * starts a loopback static file server over a StreamingAssets folder, and opens a CEF browser
 * overlay on a URL that carries the relay's WebSocket address. The nested server accepts
 * connections on a background thread and answers each request on a thread-pool worker. OnDestroy
 * stops the listener.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Martian.UI
{
    /// <summary>
    /// Desktop host for the React UI: serves the UI files from StreamingAssets over a
    /// loopback HTTP port and shows them in a UWB (CEF) browser overlay connected to
    /// the page transport relay.
    /// </summary>
    public sealed class UwbDesktopUiHost : MonoBehaviour
    {
        const string LogTag = "[UWB-DESKTOP]";
        const int BrowserWidth = 1600;
        const int BrowserHeight = 900;
        /// <summary>
        /// Start tries ports 8734 through 8749, the preferred port plus PortRange with an exclusive
        /// upper bound, and keeps the first that binds.
        /// </summary>
        const int PreferredHttpPort = 8734;
        const int PortRange = 16;
        /// <summary>
        /// Measured against Time.realtimeSinceStartup, so the wait does not depend on
        /// Time.timeScale.
        /// </summary>
        const float RelayWaitTimeoutSec = 20f;

        VoltstroStudios.UnityWebBrowser.WebBrowserUIBasic _browserUi;
        DesktopUiStaticServer _staticServer;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Bootstrap()
        {
            // The host is skipped when the React UI is off in builds, or when
            // UWB_DESKTOP_UI_DISABLE is exactly "1"; any other value leaves it on.
            if (!ReactUiSystem.EnabledInBuilds) return;
            if (Environment.GetEnvironmentVariable("UWB_DESKTOP_UI_DISABLE") == "1") return;
            // Keeps Update and coroutines running while the game window lacks focus.
            Application.runInBackground = true;

            var go = new GameObject("UwbDesktopUiHost");
            // The host and its server persist across scene loads; Bootstrap runs once per launch,
            // so only one host is created.
            DontDestroyOnLoad(go);
            go.AddComponent<UwbDesktopUiHost>();
        }

        void Start() => StartCoroutine(Run());

        IEnumerator Run()
        {
            // The loop polls once per frame until the transport exists and reports a port, or
            // until 20 real seconds pass.
            float deadline = Time.realtimeSinceStartup + RelayWaitTimeoutSec;
            while (Time.realtimeSinceStartup < deadline
                && (WebGLPageTransport.s == null || WebGLPageTransport.s.RelayPort == null))
            {
                yield return null;
            }
            // This is read again after the loop, so a timeout leaves relayPort null.
            int? relayPort = WebGLPageTransport.s != null ? WebGLPageTransport.s.RelayPort : null;
            if (!relayPort.HasValue)
            {
                Debug.LogWarning($"{LogTag} relay unavailable; desktop React UI disabled for this scene.");
                yield break;
            }

            string root = Path.Combine(Application.streamingAssetsPath, "TankOffDesktopUi");
            if (!Directory.Exists(root))
            {
                Debug.LogError($"{LogTag} missing StreamingAssets desktop UI folder: {root}");
                yield break;
            }

            // Null here means every port in the 16-port range failed to bind.
            _staticServer = DesktopUiStaticServer.Start(root, PreferredHttpPort, PortRange);
            if (_staticServer == null)
            {
                Debug.LogError($"{LogTag} failed to bind a loopback HTTP port for the desktop UI.");
                yield break;
            }

            string url = $"{_staticServer.BaseUrl}?ws=ws%3A%2F%2F127.0.0.1%3A{relayPort.Value}";
            BuildBrowser(url);
            Debug.Log($"{LogTag} started UWB desktop UI url={url} browser={BrowserWidth}x{BrowserHeight}");
        }

        /// <summary>
        /// Builds a hierarchy of canvas, then a full-screen RawImage, then WebBrowserUIBasic, and
        /// configures the browser client before activating the canvas.
        /// </summary>
        void BuildBrowser(string url)
        {
            var engine = Resources.Load<VoltstroStudios.UnityWebBrowser.Core.Engines.Engine>(
                "Cef Engine Configuration");
            if (engine == null)
            {
                Debug.LogError($"{LogTag} could not load UWB CEF engine configuration.");
                return;
            }

            // The canvas stays inactive until the browser is fully configured, so the
            // browser components initialise only once everything is wired up.
            var canvasGO = new GameObject("UwbDesktopUiCanvas");
            canvasGO.transform.SetParent(transform, false);
            canvasGO.SetActive(false);
            var canvas = canvasGO.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws this overlay above any screen-space canvas with a lower
            // order.
            canvas.sortingOrder = 5000;
            canvasGO.AddComponent<UnityEngine.UI.GraphicRaycaster>();

            var imageGO = new GameObject("UwbDesktopUiImage");
            imageGO.transform.SetParent(canvasGO.transform, false);
            var rect = imageGO.AddComponent<RectTransform>();
            // Anchors spanning 0 to 1 with zero offsets stretch the image over the whole canvas.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            imageGO.AddComponent<UnityEngine.UI.RawImage>();

            _browserUi = imageGO.AddComponent<VoltstroStudios.UnityWebBrowser.WebBrowserUIBasic>();

            var client = _browserUi.browserClient;
            client.engine = engine;
            client.initialUrl = url;
            SetInitialResolution(client, new VoltstroStudios.UnityWebBrowser.Shared.Resolution(
                BrowserWidth, BrowserHeight));
            // A fully transparent background lets the game show through transparent areas of the
            // page.
            client.backgroundColor = new Color32(0, 0, 0, 0);
            client.windowlessFrameRate = 60;
            client.communicationLayer = CreateCommunicationLayer();
            // Explicit Input System handler rather than the default legacy-input one.
            _browserUi.inputHandler = CreateInputHandler();

            canvasGO.SetActive(true);
        }

        static VoltstroStudios.UnityWebBrowser.Input.WebBrowserInputHandler CreateInputHandler()
        {
            // Both actions are read by the handler every frame, so both must be set.
            var handler = ScriptableObject.CreateInstance<
                VoltstroStudios.UnityWebBrowser.Input.WebBrowserInputSystemHandler>();
            handler.pointPosition = new UnityEngine.InputSystem.InputAction(
                "uwbPointerPosition", UnityEngine.InputSystem.InputActionType.Value, "<Pointer>/position",
                expectedControlType: "Vector2");
            handler.scrollInput = new UnityEngine.InputSystem.InputAction(
                "uwbScroll", UnityEngine.InputSystem.InputActionType.Value, "<Mouse>/scroll",
                expectedControlType: "Vector2");
            return handler;
        }

        /// <summary>
        /// Writes the client's non-public instance field named resolution through reflection. If no
        /// such field exists, GetField returns null and the client keeps its default resolution
        /// without any error.
        /// </summary>
        static void SetInitialResolution(
            VoltstroStudios.UnityWebBrowser.Core.WebBrowserClient client,
            VoltstroStudios.UnityWebBrowser.Shared.Resolution resolution)
        {
            var field = typeof(VoltstroStudios.UnityWebBrowser.Core.WebBrowserClient).GetField(
                "resolution",
                System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.NonPublic);
            field?.SetValue(client, resolution);
        }

        static VoltstroStudios.UnityWebBrowser.Communication.CommunicationLayer CreateCommunicationLayer()
        {
            // Use the pipes layer when its assembly is present; otherwise fall back to TCP.
            var pipesType = Type.GetType(
                "VoltstroStudios.UnityWebBrowser.Communication.Pipes.PipesCommunicationLayer, " +
                "VoltstroStudios.UnityWebBrowser.Communication.Pipes");
            // Type.GetType returns null when the pipes assembly is not loaded, which leads to the
            // TCP layer.
            if (pipesType != null)
                return (VoltstroStudios.UnityWebBrowser.Communication.CommunicationLayer)
                    ScriptableObject.CreateInstance(pipesType);

            return ScriptableObject.CreateInstance<
                VoltstroStudios.UnityWebBrowser.Communication.TCPCommunicationLayer>();
        }

        void OnDestroy()
        {
            // Only the HTTP server is stopped here; the canvas and browser are children of this
            // object and are destroyed with it.
            _staticServer?.Dispose();
            _staticServer = null;
        }

        /// <summary>
        /// A minimal HTTP/1.1 file server: one request per connection, GET only, and files
        /// restricted to the root folder.
        /// </summary>
        sealed class DesktopUiStaticServer : IDisposable
        {
            readonly TcpListener _listener;
            readonly Thread _thread;
            readonly string _root;
            volatile bool _disposed;

            DesktopUiStaticServer(TcpListener listener, string root, int port)
            {
                _listener = listener;
                // The root is normalised to a full path with no trailing separator, so the prefix
                // test in ResolvePath compares paths of the same form.
                _root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                BaseUrl = $"http://127.0.0.1:{port}/";
                // A background thread does not keep the process alive at exit.
                _thread = new Thread(AcceptLoop) { IsBackground = true, Name = "TankOffDesktopUi-StaticServer" };
                _thread.Start();
            }

            public string BaseUrl { get; }

            public static DesktopUiStaticServer Start(string root, int preferredPort, int portRange)
            {
                for (int port = preferredPort; port < preferredPort + portRange; ++port)
                {
                    try
                    {
                        var listener = new TcpListener(IPAddress.Loopback, port);
                        // Start throws SocketException when the port is already bound, and the
                        // loop then moves to the next port.
                        listener.Start();
                        return new DesktopUiStaticServer(listener, root, port);
                    }
                    catch (SocketException)
                    {
                        // Try the next port; a stale process can hold the preferred one.
                    }
                }
                return null;
            }

            /// <summary>
            /// Dispose stops the listener, so the blocked AcceptTcpClient throws and the _disposed
            /// check ends the loop. Other errors back off for 100 ms before the loop retries.
            /// </summary>
            void AcceptLoop()
            {
                while (!_disposed)
                {
                    try
                    {
                        var client = _listener.AcceptTcpClient();
                        // The client variable is declared inside the loop, so each queued work
                        // item captures its own connection.
                        ThreadPool.QueueUserWorkItem(_ => Serve(client));
                    }
                    catch
                    {
                        if (!_disposed) Thread.Sleep(100);
                    }
                }
            }

            /// <summary>
            /// The using block closes each connection after one response. Any exception is
            /// swallowed, so a failed read or write simply drops the connection.
            /// </summary>
            void Serve(TcpClient client)
            {
                using (client)
                {
                    try
                    {
                        var stream = client.GetStream();
                        string request = ReadRequest(stream);
                        string path = ResolvePath(request);
                        if (path == null || !File.Exists(path))
                        {
                            WriteResponse(stream, "404 Not Found", "text/plain", Encoding.UTF8.GetBytes("not found"));
                            return;
                        }

                        byte[] body = File.ReadAllBytes(path);
                        WriteResponse(stream, "200 OK", ContentType(path), body);
                    }
                    catch
                    {
                    }
                }
            }

            /// <summary>
            /// A single read of up to 4096 bytes is taken; only the request line is used. A closed
            /// connection yields "", which ResolvePath turns into a 404.
            /// </summary>
            static string ReadRequest(NetworkStream stream)
            {
                byte[] buffer = new byte[4096];
                int read = stream.Read(buffer, 0, buffer.Length);
                if (read <= 0) return "";
                return Encoding.ASCII.GetString(buffer, 0, read);
            }

            /// <summary>
            /// For example, "GET /js/app.js?v=3 HTTP/1.1" has the query dropped and the leading
            /// slash trimmed, giving root/js/app.js. A bare "/" maps to index.html. Any method
            /// other than GET, or a line with fewer than two parts, returns null.
            /// </summary>
            string ResolvePath(string request)
            {
                int end = request.IndexOf("\r\n", StringComparison.Ordinal);
                string firstLine = end >= 0 ? request.Substring(0, end) : request;
                string[] parts = firstLine.Split(' ');
                if (parts.Length < 2 || parts[0] != "GET") return null;

                string raw = parts[1].Split('?')[0].TrimStart('/');
                if (string.IsNullOrEmpty(raw)) raw = "index.html";
                // Escapes are decoded before combining, so encoded dots or separators become real
                // path parts. GetFullPath then collapses ".." segments before the containment
                // check.
                raw = Uri.UnescapeDataString(raw).Replace('/', Path.DirectorySeparatorChar);
                string candidate = Path.GetFullPath(Path.Combine(_root, raw));
                // Only the root itself or paths under root plus a separator pass; this rejects a
                // sibling such as rootX. A candidate equal to the root is a directory, so
                // File.Exists fails and the request gets a 404.
                if (!candidate.Equals(_root, StringComparison.OrdinalIgnoreCase)
                    && !candidate.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    return null;
                return candidate;
            }

            static string ContentType(string path)
            {
                // The extension match is case-insensitive; unknown extensions get a generic binary
                // type.
                switch (Path.GetExtension(path).ToLowerInvariant())
                {
                    case ".html": return "text/html; charset=utf-8";
                    case ".js": return "application/javascript; charset=utf-8";
                    case ".css": return "text/css; charset=utf-8";
                    case ".json": return "application/json; charset=utf-8";
                    case ".yaml":
                    case ".yml": return "text/yaml; charset=utf-8";
                    default: return "application/octet-stream";
                }
            }

            static void WriteResponse(NetworkStream stream, string status, string contentType, byte[] body)
            {
                // Content-Length matches the body exactly and Connection: close tells the client
                // one response ends the exchange. The header block is ASCII and ends with a blank
                // line.
                string head =
                    "HTTP/1.1 " + status + "\r\n" +
                    "Content-Type: " + contentType + "\r\n" +
                    "Content-Length: " + body.Length + "\r\n" +
                    "Connection: close\r\n" +
                    "Access-Control-Allow-Origin: *\r\n\r\n";
                byte[] bytes = Encoding.ASCII.GetBytes(head);
                stream.Write(bytes, 0, bytes.Length);
                stream.Write(body, 0, body.Length);
            }

            public void Dispose()
            {
                // The flag is set before Stop, so the exception that Stop causes in AcceptLoop is
                // read as shutdown and not retried.
                _disposed = true;
                try { _listener.Stop(); } catch { }
            }
        }
    }
}
