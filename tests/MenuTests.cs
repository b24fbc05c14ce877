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

    [Fact]
    public void M2_SettingsResendEmailRegulationTutorialBackAndChangeAccount()
    {
        Menu("Convidado", "senha123");
        Do("click ScreenMainMenu.OnClickSettings");
        AssertShows("VOCÊ ESTÁ CONECTADO COMO <color=orange>Convidado</color>");
        Do("click ScreenSettings.OnClickResendEmail");
        AssertShows("O e-mail foi reenviado.");
        Do("click PopupMessage.OnClickOk");
        lock (Store.Sync) Store.ByNickname("Convidado").Guest = false;
        Do("click ScreenSettings.OnClickResendEmail");
        AssertShows("Houve um erro na hora de reenviar");
        Do("click PopupMessage.OnClickOk", "click ScreenSettings.OnClickRegulation");
        AssertShows("ScreenRegulation");
        Do("click ScreenRegulation.OnClickBack");
        AssertShows("ScreenSettings ScreenSettings");
        Do("click ScreenSettings.OnClickHowToPlay");
        AssertShows("ScreenTutorial");
        Do("click ScreenTutorial.OnClickBack");
        AssertShows("ScreenSettings ScreenSettings");
        Do("click ScreenSettings.OnClickBack");
        AssertShows("ScreenMainMenu");
        Do("click ScreenMainMenu.OnClickSettings");
        Engine.Wait(0.3f);
        Do("click ScreenSettings.OnClickChangeAccount");
        AssertShows("ScreenLoginMode");
        Assert.Null(Sfs);
        Assert.False(PlayerPrefs.HasKey("playertokenglobalgames"));
        Assert.Equal("", Globals.playerToken + Globals.playerNickname + Globals.playerTokenFacebook);
        Login("TESTER01", "TEST_PASSWORD_1");
        Do("click ScreenMainMenu.OnClickSettings");
        AssertShows("COMO <color=orange>TESTER01<");
        Assert.DoesNotContain("ResendEmail", Show());
    }

    [Fact]
    public void M3_FriendsListsAnswersFollowAndInviteByMessageOrName()
    {
        Menu("TESTER01");
        using var buddy = new Bot("TESTER02");
        Do("click ScreenMainMenu.OnClickFriends");
        AssertShows("AMIGOS: 1/2");
        Assert.Matches("TESTER02\"\n.*\"ONLINE\"(.|\n)*tester05\"\n.*\"OFFLINE\"", Show());
        using var asker = new Bot("TESTER03");
        Add(asker, "TESTER01");
        AssertShows("TESTER03 quer ser seu amigo. Aceita?");
        Assert.Contains("TESTER03", Section("Pending"));
        Do("click PopupMessage.OnClickYes");
        AssertShows("AMIGOS: 2/3");
        Assert.DoesNotContain("Pending", Show());
        asker.Until(() => asker.events.Contains("buddyAdd"));
        using var other = new Bot("TESTER04");
        Add(other, "TESTER01");
        AssertShows("PEDIDOS DE AMIZADE");
        Do("click SnippetFriend.OnClickCancel");
        other.Reply("f_remove");
        Until(() => !Show().Contains("PEDIDOS DE AMIZADE"));
        Do("click PopupMessage.OnClickNo", "click ScreenFriends.OnClickInviteFriend");
        AssertShows("POR MENSAGEM");
        var output = Console.Out;
        var printed = new StringWriter();
        Console.SetOut(printed);
        try { Do("click ScreenFriends.OnClickByMessage"); } finally { Console.SetOut(output); }
        Assert.Contains("[share] http://www.invite.example", printed.ToString());
        Do("click ScreenFriends.OnClickInviteFriend");
        AssertShows("POR NOME");
        Do("click ScreenFriends.OnClickByName");
        AssertShows("ScreenSearchUser");
        Do("click ScreenSearchUser.OnClickBack");
        AssertShows("AMIGOS: 2/3");
        Do("click ScreenFriends.OnClickBack");
        AssertShows("ScreenMainMenu");
    }

    [Fact]
    public void M4_SearchHighlightsShowsNobodyOrSnippetsAndAddSendsRequest()
    {
        Menu("TESTER01");
        using var friend = new Bot("TESTER04");
        Do("click ScreenMainMenu.OnClickFriends");
        Engine.Wait(0.3f);
        Do("click ScreenFriends.OnClickByName");
        AssertShows("ScreenSearchUser");
        Do("click ScreenSearchUser.OnClickInviteFriend");
        Assert.Equal(Color.red, UnityEngine.Object.FindObjectOfType<ScreenSearchUser>().inputNickname.image.color);
        Do("type ScreenSearchUser.inputNickname ninguem", "click ScreenSearchUser.OnClickInviteFriend");
        Engine.Wait(0.5f);
        AssertShows("NENHUM JOGADOR ENCONTRADO");
        Do("keyboard tester0");
        AssertShows("Name Text \"tester09\"");
        Assert.DoesNotContain("NENHUM", Show());
        Assert.Equal(8, UnityEngine.Object.FindObjectOfType<ScreenSearchUser>().content.childCount);
        Do("keyboard TESTER04");
        Until(() => UnityEngine.Object.FindObjectOfType<ScreenSearchUser>().content.childCount == 1);
        Do("click SnippetPlayerSearch.OnClickAdd");
        Assert.Equal("TESTER01", friend.Reply("ir").GetUtfString("n"));
        AssertShows("ESPERANDO");
        Assert.DoesNotContain("ScreenSearchUser", Show());
        Add(friend, "TESTER01");
        AssertShows("AMIGOS: 1/3");
    }

    [Fact]
    public void M5_RankingGeneralAndFriendsWithPinnedRow()
    {
        Menu("TESTER01");
        Do("click ScreenMainMenu.OnClickRanking");
        var r = UnityEngine.Object.FindObjectOfType<ScreenRanking>();
        Until(() => r.scrollviewContent.childCount == 7);
        AssertShows("FALTAM ");
        Assert.Equal("1º TESTER01 1200 PONTOS", r.playerSnippetYou.textPosition.text + " " + r.playerSnippetYou.textName.text + " " + r.playerSnippetYou.textPoints.text);
        Do("click ScreenRanking.OnClickFilterFriends");
        Until(() => r.scrollviewContent.childCount == 3);
        Assert.Equal(new[] { "TESTER01", "TESTER02", "tester05" }, r.scrollviewContent.GetComponentsInChildren<SnippetPlayerRanking>().Select(s => s.textName.text));
        Do("click ScreenRanking.OnClickGeneral");
        Until(() => r.scrollviewContent.childCount == 7);
        Do("click ScreenRanking.OnClickBack");
        AssertShows("ScreenMainMenu");
    }

    [Fact]
    public void M6_NewRoomMakesThePlayerOwner()
    {
        Menu("TESTER01");
        Do("click ScreenMainMenu.OnClickCreatePrivateRoom");
        AssertShows("Name Text \"TESTER01\"");
        Until(() => Sfs.GetStringRV("owner") == "TESTER01");
        Assert.Contains("Button[OnClickStart]", Show());
        Assert.DoesNotContain("Button[OnClickReady]", Show());
    }

    [Fact]
    public void A1_RefusedConnectionPopupThenLostConnectionBackToMenuAndReconnect()
    {
        Start();
        GameServer.Stop();
        bool up = false;
        try
        {
            Login("TESTER01", "TEST_PASSWORD_1");
            AssertShows("PROBLEMA NA CONEXÃO");
            GameServer.Start(GamePort);
            up = true;
            Do("click PopupMessage.OnClickOk");
            Until(() => Sfs != null && Sfs.IsConnected && Sfs.BuddyList.Count == 2);
            Do("click ScreenMainMenu.OnClickCreatePrivateRoom");
            AssertShows("ScreenRoom");
            GameServer.Stop();
            GameServer.Start(GamePort);
            AssertShows("MenuController");
            Until(() => Sfs != null && Sfs.IsConnected && Sfs.BuddyList.Count == 2);
        }
        finally { if (!up) GameServer.Start(GamePort); }
    }
}
