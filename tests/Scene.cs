using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Martian;
using Martian.Core;
using Martian.UI;
using UnityEngine;
using Xunit;

// The scripts keep static singletons, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds scene objects the way the example and Unity's scene loading do, captures what the game
/// prints, and clears the scene after each test.
/// </summary>
public abstract class Scene : IDisposable
{
    protected readonly StringWriter output = new StringWriter();

    protected Scene() { Console.SetOut(output); }

    public void Dispose()
    {
        Player.Quit();
        GameData.s = null;
        UiSfxDirector.s = null;
        WebGLPageTransport.s = null;
        LobbyUIBridge.s = null;
        GarageUIBridge.s = null;
    }

    protected static T Add<T>() where T : Component, new() => new GameObject(typeof(T).Name).AddComponent<T>();

    protected static AudioClip Clip(string name) => AudioClip.Create(name, 1, 1, 44100, false);

    protected static GameSettings AddGameData(Publisher publisher)
    {
        var gameData = Add<GameData>();
        gameData.settings = ScriptableObject.CreateInstance<GameSettings>();
        gameData.settings.targetPublisher = publisher;
        gameData.lobbySettings = ScriptableObject.CreateInstance<LobbySettings>();
        return gameData.settings;
    }

    /// <summary>A CrazyIdentityForLoginBootstrap whose serialized fields hold these values, awakened as the scene does.</summary>
    protected static void AddIdentity(string userId, string token, bool authenticated)
    {
        var go = new GameObject("CrazyIdentityForLogin");
        go.SetActive(false);
        var bootstrap = go.AddComponent<CrazyIdentityForLoginBootstrap>();
        var id = ScriptableObject.CreateInstance<SOA.StringVar>();
        id.Value = userId;
        var tok = ScriptableObject.CreateInstance<SOA.StringVar>();
        tok.Value = token;
        var auth = ScriptableObject.CreateInstance<SOA.BoolVar>();
        auth.Value = authenticated;
        foreach (var (field, value) in new (string, object)[] { ("currentUserId", id), ("currentUserToken", tok), ("isAuthenticated", auth) })
            typeof(CrazyIdentityForLoginBootstrap).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bootstrap, value);
        go.SetActive(true);
    }

    /// <summary>Ticks frames until done holds, for five seconds at most.</summary>
    protected static void TickUntil(Func<bool> done)
    {
        for (int frame = 0; frame < 500 && !done(); ++frame)
        {
            Player.Tick();
            Thread.Sleep(10);
        }
    }
}
