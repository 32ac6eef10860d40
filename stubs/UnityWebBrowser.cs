// Stand-in for the UWB browser package (a CEF renderer), which is not on this machine: the members
// that UwbDesktopUiHost sets. It loads no page; WebBrowserUIBasic.Start prints the URL and the
// resolution that the real overlay would open.
using UnityEngine;

namespace VoltstroStudios.UnityWebBrowser
{
    public class WebBrowserUIBasic : MonoBehaviour
    {
        public Core.WebBrowserClient browserClient = new Core.WebBrowserClient();
        public Input.WebBrowserInputHandler inputHandler;

        void Start()
        {
            Debug.Log($"[UWB stand-in] would open {browserClient.initialUrl} at {browserClient.resolution}");
        }
    }
}

namespace VoltstroStudios.UnityWebBrowser.Core
{
    public class WebBrowserClient
    {
        public Engines.Engine engine;
        public string initialUrl;
        public Color32 backgroundColor;
        public int windowlessFrameRate;
        public Communication.CommunicationLayer communicationLayer;
        internal Shared.Resolution resolution = new Shared.Resolution(1920, 1080);
    }
}

namespace VoltstroStudios.UnityWebBrowser.Core.Engines
{
    /// <summary>Loaded from the resource "Cef Engine Configuration" that the package ships.</summary>
    public class Engine : ScriptableObject { }
}

namespace VoltstroStudios.UnityWebBrowser.Shared
{
    public struct Resolution
    {
        public Resolution(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public override string ToString() => $"{Width}x{Height}";
    }
}

namespace VoltstroStudios.UnityWebBrowser.Input
{
    public abstract class WebBrowserInputHandler : ScriptableObject { }

    public class WebBrowserInputSystemHandler : WebBrowserInputHandler
    {
        public UnityEngine.InputSystem.InputAction pointPosition;
        public UnityEngine.InputSystem.InputAction scrollInput;
    }
}

namespace VoltstroStudios.UnityWebBrowser.Communication
{
    public abstract class CommunicationLayer : ScriptableObject { }
    public class TCPCommunicationLayer : CommunicationLayer { }
}
