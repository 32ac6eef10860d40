/*
 * Checks two behaviours on scene objects built by the Scene helpers. The first is the CrazyGames
 * user id and token handed to the login form, which must be blank unless the publisher is
 * CrazyGames, the identity is authenticated and game data exists. The second is the join-room
 * sound, which falls back from its own clip to the lobby's default button clip and then to
 * silence.
 */
using Martian;
using Martian.Core;
using Martian.UI;
using Xunit;

public class IdentityAndSoundTests : Scene
{
    [Fact]
    public void LoginFormGetsCrazyGamesUserOnlyWhenSignedIn()
    {
        var settings = AddGameData(Publisher.CrazyGames);
        AddIdentity("user-1", "token-1", true);
        Assert.Equal("user-1", CrazyIdentityForLogin.GetCrazyUserIdForLoginForm());
        Assert.Equal("token-1", CrazyIdentityForLogin.GetCrazyUserTokenForLoginForm());

        // The signed-in identity is unchanged, so only the publisher switch can blank both values
        // here.
        settings.targetPublisher = Publisher.Other;
        Assert.Equal("", CrazyIdentityForLogin.GetCrazyUserIdForLoginForm());
        Assert.Equal("", CrazyIdentityForLogin.GetCrazyUserTokenForLoginForm());

        settings.targetPublisher = Publisher.CrazyGames;
        // A second bootstrap is awakened with isAuthenticated false, and the asserts expect this
        // later, signed-out identity to be the one read.
        AddIdentity("user-1", "token-1", false);
        Assert.Equal("", CrazyIdentityForLogin.GetCrazyUserIdForLoginForm());
        Assert.Equal("", CrazyIdentityForLogin.GetCrazyUserTokenForLoginForm());

        AddIdentity("user-1", "token-1", true);
        // Clearing the GameData singleton must blank both values even while signed in.
        GameData.s = null;
        Assert.Equal("", CrazyIdentityForLogin.GetCrazyUserIdForLoginForm());
        Assert.Equal("", CrazyIdentityForLogin.GetCrazyUserTokenForLoginForm());
    }

    [Fact]
    public void JoinRoomPlaysItsClipElseTheDefaultElseNothing()
    {
        AddGameData(Publisher.CrazyGames);
        GameData.s.lobbySettings.sndPressBtnDefault = Clip("press-button");
        var sfx = Add<UiSfxDirector>();
        sfx.volume = 0.5f;
        sfx.joinRoomSfx = Clip("join-room");

        sfx.OnJoinRoom();
        // Scene captures Console output, and 0.5 is the director's volume field passed through to
        // the one-shot.
        Assert.Contains("PlayOneShot join-room volume=0.5", output.ToString());

        sfx.joinRoomSfx = null;
        sfx.OnJoinRoom();
        Assert.Contains("PlayOneShot press-button volume=0.5", output.ToString());

        GameData.s.lobbySettings.sndPressBtnDefault = null;
        // Earlier PlayOneShot lines are still in the capture and would make DoesNotContain fail
        // unless cleared.
        output.GetStringBuilder().Clear();
        sfx.OnJoinRoom();
        Assert.DoesNotContain("PlayOneShot", output.ToString());
    }
}
