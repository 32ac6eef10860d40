// Plays Unity's part for the project's scripts: the start-up methods, the lobby scene's objects with
// the values their inspector fields would hold, then about 60 frames a second until Ctrl+C.
using System;
using System.Reflection;
using System.Threading;
using Martian;
using Martian.Core;
using Martian.UI;
using UnityEngine;

static class Program
{
    static void Main()
    {
        var game = typeof(GameData).Assembly;
        Player.RunInitializers(game, RuntimeInitializeLoadType.BeforeSceneLoad);

        // The lobby scene.
        var gameData = new GameObject("GameData").AddComponent<GameData>();
        gameData.settings = ScriptableObject.CreateInstance<GameSettings>();
        gameData.settings.targetPublisher = Publisher.CrazyGames;
        gameData.settings.title = "Lobby Demo";
        gameData.lobbySettings = ScriptableObject.CreateInstance<LobbySettings>();
        gameData.lobbySettings.sndPressBtnDefault = Clip("press-button");

        // No CrazyGames SDK here to sign a user in: the SOA vars stay empty and signed out.
        var identityObject = new GameObject("CrazyIdentityForLogin");
        identityObject.SetActive(false);
        var identity = identityObject.AddComponent<CrazyIdentityForLoginBootstrap>();
        SetSerializedField(identity, "currentUserId", ScriptableObject.CreateInstance<SOA.StringVar>());
        SetSerializedField(identity, "currentUserToken", ScriptableObject.CreateInstance<SOA.StringVar>());
        SetSerializedField(identity, "isAuthenticated", ScriptableObject.CreateInstance<SOA.BoolVar>());
        identityObject.SetActive(true);

        var sfx = new GameObject("UiSfxDirector").AddComponent<UiSfxDirector>();
        sfx.joinRoomSfx = Clip("join-room");
        sfx.createRoomSfx = Clip("create-room");
        sfx.tabChangeSfx = Clip("tab-change");
        sfx.loginSfx = Clip("login");

        new GameObject("PageTransport").AddComponent<WebGLPageTransport>();
        new GameObject("LobbyUIBridge").AddComponent<LobbyUIBridge>();

        Player.RunInitializers(game, RuntimeInitializeLoadType.AfterSceneLoad);

        bool quit = false;
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; quit = true; };
        while (!quit)
        {
            Player.Tick();
            Thread.Sleep(16);
        }
        Player.Quit();
    }

    static AudioClip Clip(string name) => AudioClip.Create(name, 1, 1, 44100, false);

    static void SetSerializedField(object component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
}
