/*
 * End-to-end tests of the client's menus, run inside a harness that starts the app, logs a player
 * in against local servers and drives the interface with text commands such as "click
 * Screen.Method", then checks the scene text that Show returns. Helper bots log in as other
 * players and send extension requests ("add", "createPrivate", "joinPrivate", "remove") so that
 * the player under test receives friend requests, invites and room joins. Store holds the
 * server-side accounts and invites; tests change it under the Store.Sync lock before or during a
 * run. Until is the shared polling helper, and Menu chains the usual Start, Login and Ready steps
 * in that order.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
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
    /// <summary>
    /// Looks up the live EvrivoSFS component on every access, so it is null while no connection
    /// object exists; the account-change test relies on that null.
    /// </summary>
    static EvrivoSFS Sfs => UnityEngine.Object.FindObjectOfType<EvrivoSFS>();

    /// <summary>
    /// The default password belongs to the TESTER accounts; the guest account "Convidado" passes
    /// its own password.
    /// </summary>
    static void Menu(string nick, string password = "TEST_PASSWORD_1")
    {
        Start();
        Login(nick, password);
        Ready();
    }

    /// <summary>
    /// Sfs is tested for null first because it does not exist until login creates it. The player
    /// counts as ready only when connected and no WaitingCanvas remains in the scene.
    /// </summary>
    static void Ready() => Until(() => Sfs != null && Sfs.IsConnected && !Show().Contains("WaitingCanvas"));

    /// <summary>
    /// Polls the condition every 0.1 s of engine time until it holds or the time runs out. With the
    /// default 10 s that is at most 100 waits.
    /// </summary>
    static void Until(Func<bool> condition, float seconds = 10f)
    {
        for (var t = 0f; t < seconds && !condition(); t += 0.1f) Engine.Wait(0.1f);
        // The condition is checked once more after the loop, so a condition that turned true on
        // the last wait still passes. On failure, the message carries the whole scene dump.
        Assert.True(condition(), Show());
    }

    /// <summary>
    /// A friend request from the bot: the "add" extension with the target nickname under key "n".
    /// </summary>
    static void Add(Bot bot, string nick)
    {
        var o = new SFSObject();
        o.PutUtfString("n", nick);
        bot.Ext("add", o);
    }

    /// <summary>
    /// Each friend row becomes "list:name:status", where list is the name of the row's parent, for
    /// example "Pending:TESTER03:" for a request with no status text. Tests compare whole arrays of
    /// these strings, so a row in the wrong list or position fails.
    /// </summary>
    static string[] Snippets() => UnityEngine.Object.FindObjectsOfType<SnippetFriend>().Select(f => f.transform.parent.name + ":" + f.textName.text + ":" + f.textStatus.text).ToArray();

    [Fact]
    public void M1_MainMenuConnectsBadgesAndOffersOfflineInvitesNewestFirst()
    {
        Start();
        // An empty room folder made before login; the assert after login expects the entire
        // Screenshots folder to be gone.
        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Screenshots", "Sala1"));
        // TESTER02 owns a real private room so that its stored invite points at a room that can be
        // joined. TESTER03's invite points at "Sala99", which this test never creates.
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
        // Invite 2 (TESTER03) is the newer one and must be offered first.
        AssertShows("TESTER03 convidou você para uma partida");
        Until(() => Sfs.IsConnected && Sfs.BuddyList.Count == 2);

        using var other = new Bot("TESTER04");
        // A friend request arrives while the invite popup is still pending, which raises the
        // InviteReminder badge and the friend popup.
        Add(other, "TESTER01");
        AssertShows("InviteReminder");
        AssertShows("TESTER04 quer ser seu amigo. Aceita?");
        // The first No answers the friend request, after which the reminder has to disappear. The
        // second No declines TESTER03's invite and brings up TESTER02's older one; Yes joins its
        // room.
        Do("click PopupMessage.OnClickNo");
        Until(() => !Show().Contains("InviteReminder"));
        Do("click PopupMessage.OnClickNo");
        AssertShows("TESTER02 convidou você para uma partida");
        Do("click PopupMessage.OnClickYes");
        AssertShows("RoomController");
        AssertShows("Name Text \"TESTER01\"");
        Assert.Contains("Name Text \"TESTER02\"", Show());
        // Both clients must end up in the very same room.
        Assert.Equal(owner.sfs.LastJoinedRoom.Name, Sfs.sfs.LastJoinedRoom.Name);
        // Declining one invite and accepting the other leaves no invite active in the store.
        Assert.All(Store.Invites, i => Assert.False(i.Active));
    }

    [Fact]
    public void MainMenuStart_IntroOnlyAfterAutoLoginAbandonNoticeOnce()
    {
        Menu("TESTER01");
        // Reloading the Login scene with a saved session logs in again automatically. The click
        // blocker must appear within 5 s and then clear within 4 s.
        SceneManager.LoadScene("Login");
        AssertShows("BlockClick", 5f);
        Until(() => !Show().Contains("BlockClick"), 4f);

        using var hero = new Bot("TESTER02");
        // A full match is needed before the abandon notice can exist: the player makes a room, the
        // bot joins it, the player takes the hero role and starts.
        Do("click ScreenMainMenu.OnClickCreatePrivateRoom");
        AssertShows("ScreenRoom");
        var o = new SFSObject();
        o.PutUtfString("r", Sfs.sfs.LastJoinedRoom.Name);
        hero.Ext("joinPrivate", o);
        AssertShows("Name Text \"TESTER02\"");
        Do("click ScreenRoom.OnClickMaster");
        Engine.Wait(0.5f);
        Do("click ScreenRoom.OnClickStart");
        // The start confirmation popup may or may not appear, so it is waited for only briefly and
        // answered if it shows up.
        if (WaitFor("PopupMessage", 1f)) Do("click PopupMessage.OnClickYes");
        AssertShows("GameManager");
        Do("click GameManager.OnClickSettings", "click ScreenSettingsGame.OnClickAbandonarPartida");
        AssertShows("ABANDONO");
        // After the ABANDONO notice is dismissed, the menu's settings are opened and closed. The
        // notice must not come back, because it is shown once.
        Do("click PopupMessage.OnClickOk", "click ScreenMainMenu.OnClickSettings");
        Engine.Wait(0.3f);
        Do("click ScreenSettings.OnClickBack");
        Engine.Wait(0.5f);
        Assert.DoesNotContain("ABANDONO", Show());
    }

    [Fact]
    public void M2_SettingsResendEmailRegulationTutorialBackAndChangeAccount()
    {
        // "Convidado" is a guest account, which is the case where resending the activation e-mail
        // succeeds.
        Menu("Convidado", "senha123");
        Do("click ScreenMainMenu.OnClickSettings");
        AssertShows("VOCÊ ESTÁ CONECTADO COMO <color=orange>Convidado</color>");
        Do("click ScreenSettings.OnClickResendEmail");
        AssertShows("O e-mail foi reenviado.");
        Do("click PopupMessage.OnClickOk");
        // The store now marks the same account as not a guest, so the next resend must fail with
        // the error popup.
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
        Engine.Wait(0.2f);
        Do("click ScreenMainMenu.OnClickSettings");
        Engine.Wait(0.3f);
        // Changing account must end the session entirely. The EvrivoSFS object is destroyed, the
        // saved token pref is deleted, and the three globals are null or empty, which is the only
        // way their concatenation equals "".
        Do("click ScreenSettings.OnClickChangeAccount");
        AssertShows("ScreenLoginMode");
        Assert.Null(Sfs);
        Assert.False(PlayerPrefs.HasKey("playertokenglobalgames"));
        Assert.Equal("", Globals.playerToken + Globals.playerNickname + Globals.playerTokenFacebook);
        Login("TESTER01", "TEST_PASSWORD_1");
        Ready();
        Do("click ScreenMainMenu.OnClickSettings");
        AssertShows("COMO <color=orange>TESTER01<");
        // A registered account such as TESTER01 gets no resend-e-mail option.
        Assert.DoesNotContain("ResendEmail", Show());
    }

    [Fact]
    public void M3_FriendsListsAnswersFollowAndInviteByMessageOrName()
    {
        Menu("TESTER01");
        using var buddy = new Bot("TESTER02");
        Do("click ScreenMainMenu.OnClickFriends");
        // The header counts online friends over total friends: TESTER02 is online and tester05 is
        // not.
        AssertShows("AMIGOS: 1/2");
        // Online friends are listed before offline ones; the pattern spans lines to check
        // TESTER02/ONLINE ahead of tester05/OFFLINE.
        Assert.Matches("TESTER02\"\n.*\"ONLINE\"(.|\n)*tester05\"\n.*\"OFFLINE\"", Show());
        using var asker = new Bot("TESTER03");
        Add(asker, "TESTER01");
        AssertShows("TESTER03 quer ser seu amigo. Aceita?");
        Assert.Contains("Pending:TESTER03:", Snippets());
        Do("click PopupMessage.OnClickYes");
        // Accepting the request moves TESTER03 from Pending into the friends, making 2 online out
        // of 3.
        AssertShows("AMIGOS: 2/3");
        Assert.DoesNotContain("Pending", Show());
        asker.Until(() => asker.events.Contains("buddyAdd"));
        using var other = new Bot("TESTER04");
        Add(other, "TESTER01");
        AssertShows("PEDIDOS DE AMIZADE");
        Do("click SnippetFriend.OnClickCancel");
        // Cancelling the request must reach the requesting bot, which waits for its "f_remove"
        // reply before the section is expected to vanish.
        other.Reply("f_remove");
        Until(() => !Show().Contains("PEDIDOS DE AMIZADE"));
        Do("click PopupMessage.OnClickNo", "click ScreenFriends.OnClickInviteFriend");
        AssertShows("Button[OnClickByMessage]");
        // The share action is checked through console output. The writer is swapped only around
        // that one click, and the finally block restores it even when the click throws.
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
        Do("click ScreenFriends.OnClickInviteFriend", "click ScreenFriends.OnClickByName");
        AssertShows("ScreenSearchUser");
        Do("click ScreenSearchUser.OnClickInviteFriend");
        // Inviting with an empty nickname marks the input field red instead of searching.
        Assert.Equal(Color.red, UnityEngine.Object.FindObjectOfType<ScreenSearchUser>().inputNickname.image.color);
        Do("type ScreenSearchUser.inputNickname ninguem", "click ScreenSearchUser.OnClickInviteFriend");
        Engine.Wait(0.5f);
        AssertShows("NENHUM JOGADOR ENCONTRADO");
        // A live search as the player types: "tester0" matches exactly 8 players here, and
        // "NENHUM" must be gone.
        Do("keyboard tester0");
        AssertShows("Name Text \"tester09\"");
        Assert.DoesNotContain("NENHUM", Show());
        Assert.Equal(8, UnityEngine.Object.FindObjectOfType<ScreenSearchUser>().content.childCount);
        Do("keyboard TESTER04");
        Until(() => UnityEngine.Object.FindObjectOfType<ScreenSearchUser>().content.childCount == 1);
        Do("click SnippetPlayerSearch.OnClickAdd");
        // Tapping add sends the "ir" request to TESTER04, carrying the requester's nickname under
        // key "n".
        Assert.Equal("TESTER01", friend.Reply("ir").GetUtfString("n"));
        AssertShows("ESPERANDO");
        Assert.DoesNotContain("ScreenSearchUser", Show());
        // When the target adds back, the waiting entry becomes a friend and the total rises to 3.
        Add(friend, "TESTER01");
        AssertShows("AMIGOS: 1/3");
    }

    [Fact]
    public void M5_RankingGeneralAndFriendsWithPinnedRow()
    {
        Menu("TESTER01");
        Do("click ScreenMainMenu.OnClickRanking");
        var r = UnityEngine.Object.FindObjectOfType<ScreenRanking>();
        // The general ranking here has 7 rows; the title "FALTAM " starts the time-left countdown.
        Until(() => r.scrollviewContent.childCount == 7);
        AssertShows("FALTAM ");
        // The player's own pinned row joins position, name and points into one string for the
        // check.
        Assert.Equal("1º TESTER01 1200 PONTOS", r.playerSnippetYou.textPosition.text + " " + r.playerSnippetYou.textName.text + " " + r.playerSnippetYou.textPoints.text);
        Do("click ScreenRanking.OnClickFilterFriends");
        Until(() => r.scrollviewContent.childCount == 3);
        // The friends filter lists only the player and the two friends, in ranking order.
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
        // Room variable "owner" must name the creator, and only the owner gets Start rather than
        // Ready.
        Until(() => Sfs.GetStringRV("owner") == "TESTER01");
        Assert.Contains("Button[OnClickStart]", Show());
        Assert.DoesNotContain("Button[OnClickReady]", Show());
    }

    [Fact]
    public void A1_RefusedConnectionPopupThenLostConnectionBackToMenuAndReconnect()
    {
        Start();
        // The game server is stopped before login so that the connection is refused.
        GameServer.Stop();
        // Records whether the test restarted the server itself; if not, the finally block restarts
        // it so that later tests still find it running.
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
            // Bouncing the server while in a room must drop the player back to the menu and then
            // reconnect with the full buddy list.
            GameServer.Stop();
            GameServer.Start(GamePort);
            AssertShows("MenuController");
            Until(() => Sfs != null && Sfs.IsConnected && Sfs.BuddyList.Count == 2);
        }
        finally { if (!up) GameServer.Start(GamePort); }
    }

    [Fact]
    public void FriendLists_EachPlayerInOneListInOrderWithCounts()
    {
        Start("fb1001", intro: false);
        lock (Store.Sync)
        {
            // Mutual friendships are set in the store: AnaSouza lists 102 and 105, and those two
            // accounts list 111. TESTER03 gets a Facebook id, so the Facebook list can show it.
            Store.ByNickname("AnaSouza").Buddies.AddRange(new[] { 102, 105 });
            Store.ByNickname("TESTER02").Buddies.Add(111);
            Store.ByNickname("tester05").Buddies.Add(111);
            Store.ByNickname("TESTER03").FacebookId = "fb1003";
        }
        // ElisaMelo sends her request and disconnects before AnaSouza logs in, so it has to reach
        // the friends screen as a pending request.
        using (var early = new Bot("ElisaMelo")) { Add(early, "AnaSouza"); early.Reply("is"); }
        Do("click ScreenLoginMode.OnClickLoginFacebook");
        AssertShows("ScreenMainMenu");
        using var online = new Bot("TESTER02");
        // Only TESTER02 is connected, so exactly one buddy is online.
        Until(() => Sfs != null && Sfs.BuddyList.Count(b => b.IsOnline) == 1);
        Do("click EvrivoSFS.AddRequest tester06", "click ScreenMainMenu.OnClickFriends");
        AssertShows("ESPERANDO");
        AssertShows("AMIGOS: 1/3");
        AssertShows("TESTER03");
        // Each player appears in one list, in this order: pending requests, Facebook suggestions,
        // then friends. The outgoing request to tester06 sits among the friends with status
        // ESPERANDO.
        Assert.Equal(new[] { "Pending:ElisaMelo:", "Facebook:TESTER03:", "Friends:TESTER02:ONLINE", "Friends:tester05:OFFLINE", "Friends:tester06:ESPERANDO" }, Snippets());
        // SnippetFriend#2 is the second row, TESTER03's Facebook suggestion; adding it raises the
        // total to 4, and accepting ElisaMelo then raises it to 5.
        Do("click SnippetFriend#2.OnClickAdd");
        AssertShows("AMIGOS: 1/4");
        Do("click SnippetFriend.OnClickOk");
        AssertShows("AMIGOS: 1/5");
        // The #n selector is 1-based, so the 0-based index of tester06's row in Snippets is
        // shifted by one.
        Do("click SnippetFriend#" + (Array.FindIndex(Snippets(), n => n.Contains("tester06")) + 1) + ".OnClickCancel");
        AssertShows("AMIGOS: 1/4");
        Assert.DoesNotContain("tester06", Show());
    }

    static SnippetPlayerRanking[] Rows(ScreenRanking r) => r.scrollviewContent.GetComponentsInChildren<SnippetPlayerRanking>();

    // The countdowns running on the ranking screen: the engine's coroutines that it owns.
    static int Countdowns(ScreenRanking r) =>
        ((System.Collections.IEnumerable)typeof(Engine).GetField("routines", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Cast<Coroutine>()
            .Count(c => typeof(Coroutine).GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c) == r);

    [Fact]
    public void Ranking_OwnRowFilteredPinnedEmptyAndGuestTextsAndCountdownArithmetic()
    {
        Start();
        lock (Store.Sync)
            for (int i = 0; i < 44; i++) Store.Accounts.Add(new Account { Id = 100 + i, IdGlobal = 300 + i, Nickname = "top" + i, Avatar = "", WeeklyPoints = 5000 - i });
        // A phone three hours behind UTC counts down the same minutes.
        string tz = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", "America/Sao_Paulo");
        TimeZoneInfo.ClearCachedData();
        ScreenRanking r;
        try
        {
            Login("tester06", "TEST_PASSWORD_2");
            Do("click ScreenMainMenu.OnClickRanking");
            r = UnityEngine.Object.FindObjectOfType<ScreenRanking>();
            Until(() => Rows(r).Length == 49);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
        }
        // The player's own position is pinned below the list and never repeated among the 49 rows.
        Assert.Equal("50º tester06", r.playerSnippetYou.textPosition.text + " " + r.playerSnippetYou.textName.text);
        Assert.DoesNotContain(Rows(r), s => s.textName.text == "tester06");
        // The title is "FALTAM [n DIAS ]Hh MMIN"; the days part appears only when it is nonzero.
        var m = Regex.Match(r.textTitle.text, "^FALTAM (?:([1-9]\\d*) DIAS )?(\\d+)h (\\d+)MIN$");
        Assert.True(m.Success, r.textTitle.text);
        int d = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 0, h = int.Parse(m.Groups[2].Value), min = int.Parse(m.Groups[3].Value);
        var web = new System.Net.Http.HttpClient().PostAsync("http://127.0.0.1:" + WebPort + "/api/ranking/", new System.Net.Http.StringContent("{\"IdUsuario\":6}")).Result.Content.ReadAsStringAsync().Result;
        // The endpoint returns JSON encoded as a string, so it is decoded once to a string and
        // then parsed. TempoFim is compared as a count of minutes.
        long end = (long)Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.DeserializeObject<string>(web))["TempoFim"];
        Assert.True(h < 24 && min < 60, r.textTitle.text);
        // The title must equal TempoFim or fall one minute short. For example, 1 DIAS 2h 5MIN is
        // 1440 + 120 + 5 = 1565 minutes.
        Assert.InRange(d * 1440 + h * 60 + min, end - 1, end);
        // Friends, then general again before the friends' answer: the general list alone, with one countdown.
        Engine.Command("click ScreenRanking.OnClickFilterFriends");
        Engine.Command("click ScreenRanking.OnClickGeneral");
        Engine.Wait(1f);
        Assert.Equal(49, Rows(r).Length);
        Assert.Equal(1, Countdowns(r));
        Do("click ScreenRanking.OnClickFilterFriends");
        // Among friends, tester06 is the only scorer, so it is both the sole row and 1st place.
        Until(() => Rows(r).Length == 1 && Rows(r)[0].textName.text == "tester06");
        Assert.Equal("1º", r.playerSnippetYou.textPosition.text);

        Start();
        // TESTER04 has no points: the position is hidden, and tapping its own row must open no
        // popup.
        Login("TESTER04", "TEST_PASSWORD_1");
        Do("click ScreenMainMenu.OnClickRanking");
        AssertShows("VOCÊ AINDA NÃO PONTUOU");
        r = UnityEngine.Object.FindObjectOfType<ScreenRanking>();
        Assert.False(r.playerSnippetYou.textPosition.gameObject.activeSelf);
        Do("click ScreenRanking.OnClickYourself");
        Engine.Wait(0.3f);
        Assert.DoesNotContain("PopupMessage", Show());

        Start();
        // A guest sees the general rows, with its own row showing no points; tapping that row
        // offers to resend the activation e-mail.
        Login("Convidado", "senha123");
        Do("click ScreenMainMenu.OnClickRanking");
        AssertShows("ATIVE SEU CADASTRO PARA PONTUAR");
        r = UnityEngine.Object.FindObjectOfType<ScreenRanking>();
        Assert.Equal(7, Rows(r).Length);
        Assert.Equal("Convidado", r.playerSnippetYou.textName.text);
        Assert.False(r.playerSnippetYou.textPoints.gameObject.activeSelf);
        Do("click ScreenRanking.OnClickYourself");
        AssertShows("DESEJA REENVIAR O E-MAIL DE ATIVAÇÃO DO CADASTRO?");
        Do("click PopupMessage.OnClickYes");
        AssertShows("O e-mail foi reenviado.");
    }

    [Fact]
    public void Invites_RequestBookkeepingBadgeAndOfflineInviteThatFailsToClose()
    {
        Start();
        lock (Store.Sync) Store.Invites.Add(new Invite { id = 1, idUser = 103, nameUser = "TESTER03", idUserInvited = 101, nameUserInvited = "TESTER01", roomName = "Sala99" });
        Login("TESTER01", "TEST_PASSWORD_1");
        AssertShows("TESTER03 convidou você");
        // The invite from the store is shown without being added to Globals.playerInvites.
        Assert.Empty(Globals.playerInvites);
        // The invite is removed from the store before it is declined. Declining then fails to
        // close, and the popup is still showing a second later.
        lock (Store.Sync) Store.Invites.Clear();
        Do("click PopupMessage.OnClickNo");
        Engine.Wait(1f);
        Assert.Contains("TESTER03 convidou você", Show());

        using var asker = new Bot("TESTER04");
        Add(asker, "TESTER01");
        // The same request is sent twice and both get an "is" reply, but received requests are
        // keyed by user id, so only 104 is kept.
        Add(asker, "TESTER01");
        asker.Until(() => asker.replies.Count(x => x.Key == "is") == 2);
        Engine.Wait(0.3f);
        Assert.Equal(new[] { 104 }, Sfs.invitesReceived.Keys);
        AssertShows("InviteReminder");
        var o = new SFSObject();
        o.PutUtfString("n", "TESTER01");
        // A "remove" from the asker must clear the stored request and the reminder badge.
        asker.Ext("remove", o);
        Until(() => Sfs.invitesReceived.Count == 0 && !Show().Contains("InviteReminder"));

        // Outgoing requests are tracked by id in invitesSent; when TESTER03 adds back, the entry
        // is removed and TESTER03 joins the buddy list.
        Do("click EvrivoSFS.AddRequest TESTER03");
        Until(() => Sfs.invitesSent.ContainsKey(103));
        using var friend = new Bot("TESTER03");
        Add(friend, "TESTER01");
        Until(() => Sfs.invitesSent.Count == 0 && Sfs.BuddyList.Count == 3);
    }
}
