/*
 * Plays real short matches between this game and a second client. Match logs in, has a Bot build
 * the room through extension requests, and returns once the Play scene shows; each test then waits
 * for the results screen and checks score, rankings, photos, replay or quit. Match sets the static
 * GameServer.MatchSeconds, and Dispose puts it back to 60 after each test.
 */
using System;
using System.IO;
using System.Linq;
using Evrivo;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;
using static Harness;

public class EndGameTests : IDisposable
{
    /// <summary>
    /// xUnit disposes each test's instance after it runs, so a length set by Match never carries
    /// into the next test.
    /// </summary>
    public void Dispose() => GameServer.MatchSeconds = 60;

    /// <summary>
    /// Parameters for the bot's extension requests: one UTF string, plus a second only when key2 is
    /// given; without key2, value2 is ignored.
    /// </summary>
    static ISFSObject Obj(string key, string value, string key2 = null, string value2 = null)
    {
        var o = new SFSObject();
        o.PutUtfString(key, value);
        if (key2 != null) o.PutUtfString(key2, value2);
        return o;
    }

    /// <summary>
    /// Looked up on each read, so it is always the client of the scene loaded at that moment.
    /// </summary>
    static Sfs2X.SmartFox Sfs => UnityEngine.Object.FindObjectOfType<EvrivoSFS>().sfs;

    // A real short match: this phone logs in and creates the room (owner) or joins the bot's on its invite;
    // the bot is the other player (ready, or hero and starter). Returns in the Play scene.
    public static Bot Match(string nick, string password, bool owner, string botNick = "TESTER02", int seconds = 2)
    {
        GameServer.MatchSeconds = seconds;
        Start();
        Login(nick, password);
        var bot = new Bot(botNick);
        // Frames run until the game's own client is logged in; the null-conditionals keep this
        // false while EvrivoSFS or its client is not there yet.
        bot.Until(() => UnityEngine.Object.FindObjectOfType<EvrivoSFS>()?.sfs?.MySelf != null);
        // Owner: the bot joins by the name of the game's LastJoinedRoom, so it must wait for that,
        // and it must be in the room before its ready is sent to the room; then the game makes
        // itself hero and starts.
        if (owner)
        {
            Do("click ScreenMainMenu.OnClickCreatePrivateRoom");
            bot.Until(() => Sfs.LastJoinedRoom != null);
            bot.Ext("joinPrivate", Obj("r", Sfs.LastJoinedRoom.Name));
            bot.Until(() => bot.events.Contains("roomJoin"));
            bot.Ext("ready", null, true);
            Do("click ScreenRoom.OnClickMaster");
            AssertShows(nick + " É O HERÓI");
            Do("click ScreenRoom.OnClickStart");
        }
        else
        {
            // Guest: the roles reverse. The bot creates its room, invites this player by nickname,
            // and makes itself hero only once it sees the player enter; the game readies and the
            // bot starts.
            bot.Ext("createPrivate");
            bot.Until(() => bot.events.Contains("roomJoin"));
            bot.Ext("invite", Obj("n", nick, "r", bot.sfs.LastJoinedRoom.Name));
            AssertShows("QUER JOGAR?");
            Do("click PopupMessage.OnClickYes");
            bot.Until(() => bot.events.Contains("userEnterRoom"));
            bot.Ext("master", null, true);
            AssertShows(botNick + " É O HERÓI");
            Do("click ScreenRoom.OnClickReady");
            bot.Ext("start", null, true);
        }
        AssertShows("GameManager");
        Engine.Wait(0.2f);
        return bot;
    }

    [Fact]
    public void E1_ResultsShowScorePhotosOwnRankingAndCountTheMatch()
    {
        // Console output is captured only around the wait for the results, so the analytics line
        // of the finished match lands in log; the finally restores stdout even when the wait
        // fails.
        var log = new StringWriter();
        var stdout = Console.Out;
        using var bot = Match("TESTER01", "TEST_PASSWORD_1", true, seconds: 3);
        Do("click GameManager.OnClickScreenshot");
        // The webcam texture is a private static field, read by reflection with a null target; the
        // screenshot click must have started it, and after the results it is null again.
        var camera = typeof(WebCamService).GetField("webCamTexture", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        Assert.True(((WebCamTexture)camera.GetValue(null)).isPlaying);
        Console.SetOut(log);
        try { AssertShows(" <size=60>pontos"); Engine.Wait(1f); }
        finally { Console.SetOut(stdout); }
        var s = Show();
        Assert.Contains("Score Text \"0 <size=60>pontos</size>\"", s);
        Assert.Contains("[analytics] MatchFinished param=0", log.ToString());
        Assert.Contains("Foto(Clone)", s);
        Assert.Contains("Position Text \"1º\"", s);
        Assert.Contains("Points Text \"1200 PONTOS\"", s);
        // The finished match counts once in the stored rate counter.
        Assert.Equal(1, StorageManager.instance.GetRateCounter());
        Assert.Null(camera.GetValue(null));
        Do("click EndGameController.OnClickFilterFriends");
        AssertShows("FriendsOn Button");
        Assert.Contains("Position Text \"1º\"", Show());
    }

    [Fact]
    public void E2_OwnerPlaysAgainWithThePlayersInvitedThenQuitsToTheMenu()
    {
        using var bot = Match("TESTER01", "TEST_PASSWORD_1", true);
        AssertShows(" <size=60>pontos");
        // Kept to prove that Play Again opens a new room instead of reusing this one.
        var old = Sfs.LastJoinedRoom.Name;
        Do("click EndGameController.OnClickPlayAgain");
        AssertShows("ScreenRoom");
        // The latest invite reply names the new room, which must be the game's only joined room,
        // so the old one was left.
        var room = bot.Reply("invite").GetUtfString("r");
        Assert.Equal(Sfs.LastJoinedRoom.Name, room);
        Assert.NotEqual(old, room);
        Assert.Single(Sfs.JoinedRooms);
        bot.Ext("joinPrivate", Obj("r", room));
        AssertShows("Name Text \"TESTER02\"");
        bot.Ext("ready", null, true);
        Do("click ScreenRoom.OnClickMaster");
        AssertShows("TESTER01 É O HERÓI");
        Do("click ScreenRoom.OnClickStart");
        AssertShows("GameManager");
        AssertShows(" <size=60>pontos");
        Do("click EndGameController.OnClickQuit");
        AssertShows("ScreenMainMenu");
        // The bot's events are never cleared in this test, so exits from both rooms count toward
        // the two.
        bot.Until(() => bot.events.Count(e => e == "userExitRoom") >= 2);
        Assert.Empty(Sfs.JoinedRooms);
    }

    // The others' results: their own row in each ranking (a guest's hidden, with the activation e-mail offer),
    // no photos taken: the list hidden; only quit, back to the Menu.
    [Fact]
    public void EndGame_OthersSeeTheirRankingOrGuestOfferAndOnlyQuit()
    {
        // The game joins the bot's room as a guest: its results show no photos and offer only the
        // guest's quit.
        using (var bot = Match("tester05", "TEST_PASSWORD_2", false, "TESTER01"))
        {
            AssertShows(" <size=60>pontos");
            Engine.Wait(0.5f);
            var s = Show();
            Assert.DoesNotContain("Photos", s);
            Assert.DoesNotContain("PlayAgain", s);
            Assert.Contains("QuitSlave", s);
            Assert.Contains("Position Text \"4º\"", s);
            Do("click EndGameController.OnClickFilterFriends");
            AssertShows("Position Text \"2º\"");
            Do("click EndGameController.OnClickYourself");
            Assert.DoesNotContain("PopupMessage", Show());
            // Cleared so the wait below sees only the exit this quit causes.
            bot.events.Clear();
            Do("click EndGameController.OnClickQuit");
            AssertShows("ScreenMainMenu");
            bot.Until(() => bot.events.Contains("userExitRoom"));
        }
        // A second match, with an account the results treat as a guest: no position row, and its
        // own row offers to resend the activation e-mail.
        using (var bot = Match("Convidado", "senha123", false, "TESTER01"))
        {
            AssertShows("GuestPlayer Text");
            var s = Show();
            Assert.Contains("Name Text \"Convidado\"", s);
            Assert.DoesNotContain("Position Text", s);
            Do("click EndGameController.OnClickYourself");
            AssertShows("DESEJA REENVIAR O E-MAIL");
            Do("click PopupMessage.OnClickYes");
            AssertShows("O e-mail foi reenviado.");
        }
    }
}
