using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Evrivo;
using Sfs2X.Entities.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Harness;

public class MenuTests
{
    static EvrivoSFS Sfs => UnityEngine.Object.FindObjectOfType<EvrivoSFS>();

    static void Menu(string nick, string password = "TEST_PASSWORD_1")
    {
        Start();
        Login(nick, password);
        Until(() => Sfs != null && Sfs.IsConnected);
    }

    static void Until(Func<bool> condition, float seconds = 10f)
    {
        for (var t = 0f; t < seconds && !condition(); t += 0.1f) Engine.Wait(0.1f);
        Assert.True(condition(), Show());
    }

    static void Add(Bot bot, string nick)
    {
        var o = new SFSObject();
        o.PutUtfString("n", nick);
        bot.Ext("add", o);
    }

    static string Section(string name) => Regex.Match(Show(), "\n( *)" + name + "\n(.*?)(?=\n\\1\\S|$)", RegexOptions.Singleline).Value;

    [Fact]
    public void M1_MainMenuConnectsBadgesAndOffersOfflineInvitesNewestFirst()
    {
        Start();
        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Screenshots", "Sala1"));
        using var owner = new Bot("TESTER02");
        owner.Ext("createPrivate");
        owner.Until(() => owner.events.Contains("roomJoin"));
        lock (Store.Sync)
        {
            Store.Invites.Add(new Invite { id = 1, idUser = 102, nameUser = "TESTER02", idUserInvited = 101, nameUserInvited = "TESTER01", roomName = owner.sfs.LastJoinedRoom.Name });
            Store.Invites.Add(new Invite { id = 2, idUser = 103, nameUser = "TESTER03", idUserInvited = 101, nameUserInvited = "TESTER01", roomName = "Sala99" });
        }
        Login("TESTER01", "TEST_PASSWORD_1");
        Assert.DoesNotContain("BlockClick", Show());
        Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "Screenshots")));
        AssertShows("TESTER03 convidou você para uma partida");
        Until(() => Sfs.IsConnected && Sfs.BuddyList.Count == 2);

        using var other = new Bot("TESTER04");
        Add(other, "TESTER01");
        AssertShows("InviteReminder");
        AssertShows("TESTER04 quer ser seu amigo. Aceita?");
        Do("click PopupMessage.OnClickNo");
        Until(() => !Show().Contains("InviteReminder"));
        Do("click PopupMessage.OnClickNo");
        AssertShows("TESTER02 convidou você para uma partida");
        Do("click PopupMessage.OnClickYes");
        AssertShows("RoomController");
        AssertShows("Name Text \"TESTER01\"");
        Assert.Contains("Name Text \"TESTER02\"", Show());
        Assert.Equal(owner.sfs.LastJoinedRoom.Name, Sfs.sfs.LastJoinedRoom.Name);
        Assert.All(Store.Invites, i => Assert.False(i.Active));
    }

    [Fact]
    public void MainMenuStart_IntroOnlyAfterAutoLoginAbandonNoticeOnce()
    {
        Menu("TESTER01");
        SceneManager.LoadScene("Login");
        AssertShows("BlockClick", 5f);
        Until(() => !Show().Contains("BlockClick"), 4f);

        using var hero = new Bot("TESTER02");
        Do("click ScreenMainMenu.OnClickCreatePrivateRoom");
        AssertShows("ScreenRoom");
        var o = new SFSObject();
        o.PutUtfString("r", Sfs.sfs.LastJoinedRoom.Name);
        hero.Ext("joinPrivate", o);
        AssertShows("Name Text \"TESTER02\"");
        Do("click ScreenRoom.OnClickMaster");
        Engine.Wait(0.5f);
        Do("click ScreenRoom.OnClickStart");
        if (WaitFor("PopupMessage", 1f)) Do("click PopupMessage.OnClickYes");
        AssertShows("GameManager");
        Do("click GameManager.OnClickSettings", "click ScreenSettingsGame.OnClickAbandonarPartida");
        AssertShows("ABANDONO");
        Do("click PopupMessage.OnClickOk", "click ScreenMainMenu.OnClickSettings");
        Engine.Wait(0.3f);
        Do("click ScreenSettings.OnClickBack");
        Engine.Wait(0.5f);
        Assert.DoesNotContain("ABANDONO", Show());
    }
}
