using UnityEngine;

namespace Martian.UI
{
    /// <summary>
    /// Bridge between the page UI and the game: the JS side calls
    /// <c>SynagenUI_Send(json)</c> and this receives it. Renders nothing itself.
    /// </summary>
    public class WebGLPageTransport : MonoBehaviour
    {
        public static WebGLPageTransport s;

        // Desktop/editor HUD preview relay.
        EditorUiWsRelay _relay;

#if UNITY_WEBGL && !UNITY_EDITOR
        [System.Runtime.InteropServices.DllImport("__Internal")]
        static extern void SynagenUI_Send(string json);

        [System.Runtime.InteropServices.DllImport("__Internal")]
        static extern void SynagenUI_InstallReceiver();
#else
        static void SynagenUI_Send(string json) { /* native stub */ }
        static void SynagenUI_InstallReceiver() { }
#endif

        void Awake()
        {
            s = this;
            // The page side addresses this object by name.
            gameObject.name = "SynagenUIBridge";
        }

        void Start()
        {
            // The relay only runs in the Editor or when the React UI is enabled in builds.
            if (!Application.isEditor && !ReactUiSystem.EnabledInBuilds) {
                enabled = false;
                return;
            }

            SynagenUI_InstallReceiver();
            _relay = EditorUiWsRelay.TryStart(17801);
            if (_relay != null)
                Debug.Log($"[SynagenUI] Editor HUD preview relay listening on ws://127.0.0.1:{_relay.Port} — " +
                    $"open the overlay harness with ?ws=ws%3A%2F%2F127.0.0.1%3A{_relay.Port} to watch this session live.");
            else
                Debug.LogWarning("[SynagenUI] Editor HUD preview relay could not bind a port (17801-17816 all taken) — preview disabled this session.");
        }

        public int? RelayPort => _relay?.Port;

        void Update()
        {
            if (_relay == null) return;
            // A newly connected client gets the whole current state re-published.
            if (_relay.TakeClientConnected())
                LobbyUIBridge.s?.InvalidatePublishedState();
            while (_relay.Incoming.TryDequeue(out var json))
                OnJsMessage(json);
        }

        void OnDestroy()
        {
            _relay?.Dispose();
            _relay = null;
        }

        /// <summary>C#→JS. <paramref name="paramsJson"/> is already serialized JSON.</summary>
        public void Send(string method, string paramsJson)
        {
            string envelope = "{\"jsonrpc\":\"2.0\",\"method\":\"" + method + "\",\"params\":" + paramsJson + "}";
            _relay?.Broadcast(envelope);
            SynagenUI_Send(envelope);
        }

        /// <summary>JS→C#. Routed to LobbyUIBridge when present, otherwise to
        /// GarageUIBridge.</summary>
        public void OnJsMessage(string json)
        {
            if (LobbyUIBridge.s != null) { LobbyUIBridge.s.HandleCommand(json); return; }
            GarageUIBridge.s?.HandleCommand(json);
        }
    }
}
