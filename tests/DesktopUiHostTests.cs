/*
 * Runs the desktop page host through the player loop and checks its logs and HTTP answers. With a
 * page transport added, the after-scene-load initializers must start the host, whose URL names the
 * transport's relay port. The page must equal the shipped index.html, and unknown or encoded
 * dot-dot paths must give 404. With UWB_DESKTOP_UI_DISABLE set, no [UWB-DESKTOP] line may appear.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Martian.UI;
using UnityEngine;
using Xunit;

public class DesktopUiHostTests : Scene
{
    [Fact]
    public void ServesTheShippedPageNamingTheRelayAndNothingOutsideIt()
    {
        var transport = Add<WebGLPageTransport>();
        Player.RunInitializers(typeof(UwbDesktopUiHost).Assembly, RuntimeInitializeLoadType.AfterSceneLoad);
        TickUntil(() => output.ToString().Contains("started UWB desktop UI"));

        string url = Regex.Match(output.ToString(), @"started UWB desktop UI url=(\S+)").Groups[1].Value;
        Assert.EndsWith($"/?ws=ws%3A%2F%2F127.0.0.1%3A{transport.RelayPort}", url);

        using var http = new HttpClient();
        var page = http.GetAsync(url).Result;
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        Assert.Equal("text/html", page.Content.Headers.ContentType.MediaType);
        string shipped = Path.Combine(Application.streamingAssetsPath, "TankOffDesktopUi", "index.html");
        Assert.Equal(File.ReadAllText(shipped), page.Content.ReadAsStringAsync().Result);

        var baseUri = new Uri(url);
        Assert.Equal(HttpStatusCode.NotFound, http.GetAsync(new Uri(baseUri, "/missing.html")).Result.StatusCode);

        // HttpClient folds dot segments, so the encoded ../ request goes out as raw bytes.
        Assert.True(File.Exists(Path.Combine(Application.dataPath, "Game.dll")));
        using var client = new TcpClient("127.0.0.1", baseUri.Port);
        var stream = client.GetStream();
        // Decoded, the two segments climb from TankOffDesktopUi through StreamingAssets to
        // dataPath, where Game.dll was just shown to exist.
        stream.Write(Encoding.ASCII.GetBytes("GET /%2e%2e/%2e%2e/Game.dll HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n"));
        string response = new StreamReader(stream).ReadLine();
        Assert.Equal("HTTP/1.1 404 Not Found", response);
    }

    [Fact]
    public void DisableSwitchKeepsTheHostOff()
    {
        Environment.SetEnvironmentVariable("UWB_DESKTOP_UI_DISABLE", "1");
        try
        {
            var transport = Add<WebGLPageTransport>();
            Player.RunInitializers(typeof(UwbDesktopUiHost).Assembly, RuntimeInitializeLoadType.AfterSceneLoad);
            int frames = 0;
            // Because && short-circuits, frames counts only after the relay port is set, which
            // leaves the host 31 more frames to log.
            TickUntil(() => transport.RelayPort != null && ++frames > 30);
            Assert.DoesNotContain("[UWB-DESKTOP]", output.ToString());
        }
        finally
        {
            Environment.SetEnvironmentVariable("UWB_DESKTOP_UI_DISABLE", null);
        }
    }
}
