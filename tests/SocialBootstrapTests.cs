/*
 * Checks that SocialBootstrap.Init picks the PHP provider when the Resources/Net toggle file is
 * absent. When the file holds true, Init picks the Nakama provider, with a local endpoint and a
 * channel taken from the game title.
 */
using System.IO;
using Martian;
using Martian.Net;
using Martian.Net.Nakama;
using Martian.Net.NakamaPhpAdapter;
using UnityEngine;
using Xunit;

public class SocialBootstrapTests : Scene
{
    [Fact]
    public void ToggleSwitchesFromPhpToNakamaWithShippedSettings()
    {
        string toggle = Path.Combine(Application.dataPath, "Resources", "Net", "UseNakamaSocial.json");
        // Removing the file first keeps the PHP default independent of earlier runs.
        File.Delete(toggle);
        SocialBootstrap.Init();
        Assert.IsType<PhpSocialProvider>(SocialProvider.Current);

        AddGameData(Publisher.CrazyGames).title = "Lobby Demo";
        File.WriteAllText(toggle, "{\"Value\": true}");
        try
        {
            SocialBootstrap.Init();
            var nakama = Assert.IsType<NakamaSocialProvider>(SocialProvider.Current);
            Assert.Equal("http://127.0.0.1:7350", nakama.Config.Endpoint);
            // The title "Lobby Demo" is expected in lower case as the channel.
            Assert.Equal("lobby demo", nakama.Config.GameChannel);
        }
        finally
        {
            // Deleting the toggle again lets later tests see the PHP default.
            File.Delete(toggle);
        }
    }
}
