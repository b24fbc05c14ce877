/*
 * Drives the running game through the harness's text commands and bot clients to check the private
 * room lobby: slots, invites, ready marks, hero choice, kicking, promo codes, settings and
 * starting a match. Each test logs a phone in through Phone or Owner and adds bots that act as
 * other players by sending extension commands. The phone's state is then read from the live
 * ScreenRoom and EvrivoSFS objects or from Show() output. Helpers such as Joins, AcceptsInvite and
 * Slots read RoomName, so the phone must already be in a room before they run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evrivo;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests.Buddylist;
using UnityEngine;
using Xunit;
using static Harness;

public class RoomTests
{
    /// <summary>
    /// These are looked up in the scene on every access, so they give null while no such object
    /// exists and find the new object after a scene change; RoomName also needs the phone to have
    /// joined a room.
    /// </summary>
    static EvrivoSFS Sfs => UnityEngine.Object.FindObjectOfType<EvrivoSFS>();
    static ScreenRoom Room => UnityEngine.Object.FindObjectOfType<ScreenRoom>();
    static string RoomName => Sfs.sfs.LastJoinedRoom.Name;

    static void Until(Func<bool> condition, string what)
    {
        // Polls in steps of 0.1 seconds of engine time for up to about 10 seconds. It then checks
        // once more, so a condition that turns true during the last wait still passes. On failure
        // the message carries the current Show() output.
        for (var t = 0f; t < 10f && !condition(); t += 0.1f) Engine.Wait(0.1f);
        Assert.True(condition(), what + "\n" + Show());
    }

    // A phone logged in and connected to the game server.
    static void Phone(string nick, string password, bool servers = true)
    {
        // servers is passed on to Start; tests that log a second phone in within the same test
        // pass false. The final short wait lets the scene settle after MySelf is set.
        Start(null, servers, intro: false);
        Login(nick, password);
        Until(() => Sfs != null && Sfs.sfs != null && Sfs.sfs.MySelf != null, "game server login");
        Engine.Wait(0.3f);
    }

    // TESTER01 (buddies TESTER02, tester05) makes a new room and is its owner.
    static void Owner()
    {
        Phone("TESTER01", "TEST_PASSWORD_1");
        Do("click ScreenMainMenu.OnClickCreatePrivateRoom");
        // Slot 0 holding TESTER01 is taken as proof that the room screen is up and the phone owns
        // it.
        Until(() => Room != null && Room.players[0].nameText.text == "TESTER01", "own room");
    }

    static ISFSObject Obj(string k, string v, string k2 = null, string v2 = null)
    {
        // The second pair is added only when k2 is not null, so one-pair calls send a single key.
        var o = new SFSObject();
        o.PutUtfString(k, v);
        if (k2 != null) o.PutUtfString(k2, v2);
        return o;
    }

    static Bot Joins(string nick)
    {
        var b = new Bot(nick);
        // Uses the phone's current room name, so the phone must be in a room first. It waits until
        // the phone shows the bot's name, not just until the bot joins.
        b.Ext("joinPrivate", Obj("r", RoomName));
        b.Until(() => Room.players.Any(p => p.nameText.text == nick));
        return b;
    }

    // A bot in a room of its own, as its owner.
    static Bot Host(string nick)
    {
        var b = new Bot(nick);
        // The phone is not in this room, so the bot waits for its own roomJoin event instead of
        // reading the phone's screen.
        b.Ext("createPrivate");
        b.Until(() => b.events.Contains("roomJoin"));
        return b;
    }

    // The bot invites this phone to a room, and the phone answers SIM.
    static void Accepts(Bot b, string room = null)
    {
        // The room defaults to the bot's own room; the R2 error test passes other names to reach
        // full, playing and missing rooms.
        b.Ext("invite", Obj("n", "TESTER01", "r", room ?? b.sfs.LastJoinedRoom.Name));
        AssertShows(b.sfs.MySelf.Name + " convidou você para uma partida");
        Do("click PopupMessage.OnClickYes");
    }

    // A bot online and free to play, as the game sets itself after the buddy list.
    static Bot Free(string nick)
    {
        var b = new Bot(nick);
        // The pattern test "is false" fails while the variable is missing or not a bool, so the
        // wait lasts until the phone's buddy list has received the new value.
        b.sfs.Send(new SetBuddyVariablesRequest(new List<BuddyVariable> { new SFSBuddyVariable("inGame", false) }));
        Until(() => Sfs.BuddyList.Any(x => x.Name == nick && EvrivoSFS.GetVar(x, "inGame") is false), nick + " free to play");
        return b;
    }

    // Each slot as the phone shows it: the player's name, W waiting for an invite, - empty.
    static string Slots => Room == null ? "" : string.Join(",", Room.players.Select(p => !p.isEmpty ? p.nameText.text : p.spinner.gameObject.activeSelf ? "W" : "-"));

    static void InviteBoth()
    {
        // Waits for tester05 to appear in the friends list before adding both friends. The tests
        // then expect W in slots 1 and 2, so waiting slots fill the first empty places rather than
        // the clicked one.
        Do("click SnippetRoomPlayer#4.OnClickSlot");
        AssertShows("Name Text \"tester05\"");
        Do("click SnippetFriend.OnClickAdd", "click SnippetFriend#2.OnClickAdd", "click ScreenFriendsPlay.OnClickBack");
    }

    static void Refuses(Bot b)
    {
        // A fixed wait is used instead of a condition, because some callers then assert that the
        // slots did not change.
        var no = Obj("n", "TESTER01");
        no.PutBool("a", false);
        b.Ext("answer", no);
        Engine.Wait(0.3f);
    }

    // The bot says SIM to TESTER01's invite and joins the room, as the invited phone does.
    static void AcceptsInvite(Bot b)
    {
        // The answer and the join are two separate commands; the wait ends only when the phone
        // shows the bot's name in a slot.
        var yes = Obj("n", "TESTER01");
        yes.PutBool("a", true);
        b.Ext("answer", yes);
        b.Ext("joinPrivate", Obj("r", RoomName));
        b.Until(() => Room.players.Any(p => p.nameText.text == b.sfs.MySelf.Name));
    }

    static bool Ready(int slot) => Room.players[slot].readyIcon.gameObject.activeSelf;

    static void Popup(string message)
    {
        // The closing quote is left off, so message need only be the start of the shown text.
        AssertShows("Message Text \"" + message);
        Do("click PopupMessage.OnClickOk");
        Engine.Wait(0.1f);
    }

    [Fact]
    public void R1_LobbyShowsPlayersMarksHeroKickAndStartLoadsPlayEverywhere()
    {
        Owner();
        try
        {
            // With GYROSCOPE set to "0" the hero click shows the no-gyroscope popup. The finally
            // block clears the variable so that the later hero click and other tests run without
            // it.
            Environment.SetEnvironmentVariable("GYROSCOPE", "0");
            Do("click ScreenRoom.OnClickMaster");
            Popup("Esse aparelho não possui giroscópio");
        }
        finally { Environment.SetEnvironmentVariable("GYROSCOPE", null); }
        using var b2 = Free("TESTER02");
        using var b3 = Free("tester05");
        InviteBoth();
        AcceptsInvite(b2);
        AcceptsInvite(b3);
        // Both accepted invites now show names instead of W, and the fourth slot stays empty.
        Until(() => Slots == "TESTER01,TESTER02,tester05,-", "accepted invites wait no more");
        AssertShows("Start Button[OnClickStart]");
        Assert.DoesNotContain("Ready Button", Show());
        // The test expects the amount text to read x3 while three slots hold players.
        Assert.Contains("Amount Text \"<size=40>x</size>3\"", Show());
        // Kick buttons show only on other players' slots: not on the owner's slot 0 and not on the
        // empty slot 3.
        Assert.Equal(new[] { false, true, true, false }, Room.players.Select(p => p.btKick.gameObject.activeSelf));
        // The same ready command is sent again later and then clears the mark, so each send
        // toggles the player's mark.
        b2.Ext("ready", null, true);
        Until(() => Ready(1) && !Ready(0) && !Ready(2), "TESTER02's ready mark");
        Do("click ScreenRoom.OnClickMaster");
        AssertShows("TESTER01 É O HERÓI");
        Assert.True(Room.players[0].masterIcon.gameObject.activeSelf);
        // Slot #3 holds tester05, which is why b3 is the bot that waits to be removed from the
        // room.
        Do("click SnippetRoomPlayer#3.OnClickKick");
        b3.Until(() => b3.events.Contains("userExitRoom"));
        Until(() => Slots == "TESTER01,TESTER02,-,-", "kicked slot emptied");
        b2.Ext("ready", null, true);
        Until(() => !Ready(1), "TESTER02 not ready any more");
        Do("click ScreenRoom.OnClickStart");
        // With TESTER02 no longer ready, start asks for confirmation. Yes goes on, and the game
        // scene appears only after b2 receives its start reply.
        AssertShows("Nem todos os jogadores marcaram que estão prontos");
        Do("click PopupMessage.OnClickYes");
        b2.Reply("start");
        AssertShows("GameManager");
    }

    [Fact]
    public void R1_PromoCodePanelAndInsertCodeBranches()
    {
        // The loop clears any number of popups that a guest login may show before the menu can be
        // used.
        Phone("Convidado", "senha123");
        while (Show().Contains("PopupMessage(")) Do("click PopupMessage.OnClickOk");
        Do("click ScreenMainMenu.OnClickCreatePrivateRoom");
        Until(() => Room != null && Room.players[0].nameText.text == "Convidado", "guest's room");
        Do("type ScreenRoom.inputFieldCode BATATA10", "click ScreenRoom.OnClickInsertCode");
        Popup("Você precisa ativar o seu cadastro");

        // This logs a second phone in within the same test, so servers is false.
        Phone("TESTER01", "TEST_PASSWORD_1", false);
        Do("click ScreenMainMenu.OnClickCreatePrivateRoom");
        Until(() => Room != null, "room");
        Do("click ScreenRoom.OnClickInfoCode");
        AssertShows("INSIRA UM CÓDIGO PROMOCIONAL");
        Do("click ScreenRoom.OnClickClosePromoCode");
        Engine.Wait(0.4f);
        Assert.DoesNotContain("PanelPromoCode", Show());
        // With an empty field, insert marks the input red and shows no popup.
        Do("click ScreenRoom.OnClickInsertCode");
        Assert.Equal(Color.red, Room.inputFieldCode.image.color);
        Assert.DoesNotContain("PopupMessage(", Show());
        // Console output is captured to count analytics lines and is restored in finally, even
        // when an assertion fails.
        var output = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Do("type ScreenRoom.inputFieldCode BATATA10", "click ScreenRoom.OnClickInsertCode");
            AssertShows("Title Text \"SUCESSO\"");
            Popup("Código resgatado! Você ganhou 10 pontos.");
            Do("click ScreenRoom.OnClickInsertCode");
            AssertShows("Title Text \"ERRO\"");
            Popup("Você já usou este código");
        }
        finally { Console.SetOut(output); }
        // Exactly one CodeUsed line is expected, so only the successful redeem logs it and the
        // repeated code does not.
        Assert.Single(log.ToString().Split('\n'), l => l.StartsWith("[analytics] CodeUsed param=BATATA10"));
    }

    [Fact]
    public void R2_InvitesFromTheEmptySlotOnlineAndOfflineAndJoinFromTheRoomScene()
    {
        Owner();
        string mine = RoomName;
        using var b2 = Free("TESTER02");
        Do("click SnippetRoomPlayer#2.OnClickSlot");
        AssertShows("Name Text \"tester05\"");
        var list = Show();
        // The online friend is listed before the offline one, and the text after tester05's name
        // must contain OFFLINE.
        Assert.True(list.IndexOf("\"TESTER02\"") < list.IndexOf("\"tester05\""), list);
        Assert.Contains("Status Text \"OFFLINE\"", list.Substring(list.IndexOf("\"tester05\"")));
        Do("click SnippetFriend.OnClickAdd", "click SnippetFriend#2.OnClickAdd", "click ScreenFriendsPlay.OnClickBack");
        // The online invite reaches the bot with the phone's room name. The offline one is kept in
        // Store.Invites under idUserInvited 105 for that room.
        Assert.Equal(mine, b2.Reply("invite").GetUtfString("r"));
        Until(() => Store.Invites.Any(i => i.idUserInvited == 105 && i.roomName == mine), "offline invite kept");
        Assert.Equal("TESTER01,W,W,-", Slots);
        Refuses(b2);
        // A refusal removes one waiting slot: W,W becomes W,-.
        Until(() => Slots == "TESTER01,W,-,-", "refusal frees a waiting slot");
        // The bot refused but can still join the room directly, which the last part of this test
        // relies on.
        b2.Ext("joinPrivate", Obj("r", mine));
        b2.Until(() => b2.events.Contains("roomJoin"));

        // From the Room scene: an invite to another room, SIM, and there an empty slot of a room not its own.
        using var b3 = Host("TESTER03");
        // The phone leaves its own room for TESTER03's, where it sits in slot 1 behind the owner.
        Accepts(b3);
        Until(() => Room != null && Room.players[0].nameText.text == "TESTER03" && Room.players[1].nameText.text == "TESTER01", "in TESTER03's room");
        Do("click SnippetRoomPlayer#3.OnClickSlot");
        // A player who does not own the room gets this popup on an empty slot and stays on
        // ScreenRoom.
        Popup("Somente TESTER03 pode convidar amigos nessa partida.");
        Assert.Contains("ScreenRoom", Show());

        // tester05 signs in later: the kept invite is offered in the menu and SIM joins that room.
        Phone("tester05", "TEST_PASSWORD_2", false);
        // TESTER01 left the room, so TESTER02, who joined it earlier, is now listed first and
        // tester05 joins behind.
        AssertShows("TESTER01 convidou você para uma partida");
        Do("click PopupMessage.OnClickYes");
        Until(() => Room != null && Room.players[0].nameText.text == "TESTER02" && Room.players[1].nameText.text == "tester05", "in the kept invite's room");
    }

    [Fact]
    public void R2_JoiningAFullPlayingOrVanishedRoomShowsItsErrorAndTheMenu()
    {
        Phone("TESTER01", "TEST_PASSWORD_1");
        using var owner = Host("TESTER02");
        string room = owner.sfs.LastJoinedRoom.Name;
        // Together with the owner these three bots make four players, so the room is full.
        var bots = new[] { "TESTER03", "TESTER04", "tester06" }.Select(n => new Bot(n)).ToList();
        foreach (var b in bots)
        {
            b.Ext("joinPrivate", Obj("r", room));
            b.Until(() => b.events.Contains("roomJoin"));
        }
        void Invited(string to, string error)
        {
            Accepts(owner, to);
            Popup(error);
            AssertShows("ScreenMainMenu");
        }
        // Each Invited call makes the phone accept an invite to the given room. It then expects
        // that error and a return to the main menu.
        Invited(room, "A sala já está cheia");
        // One bot leaves so that the next error comes from the match being in play, not from a
        // full room. The owner then takes the hero role and starts.
        bots[2].Ext("exitRoom");
        owner.Ext("master", null, true);
        owner.Ext("start", null, true);
        owner.Reply("start");
        Invited(room, "A sala já está em jogo");
        // No bot ever joined or created this name, so it hits the missing-room case.
        Invited("Sala0", "A sala não existe mais");
        bots.ForEach(b => b.Dispose());
    }

    [Fact]
    public void R3_RoomSettingsTogglesQualityHowToPlayAndAbandon()
    {
        Owner();
        Do("click ScreenRoom.OnClickSettings");
        AssertShows("ScreenSettingsGame");
        // Before a hero is chosen, the settings screen hides the camera quality and AR options.
        // After the hero click they show.
        Assert.DoesNotContain("QualidadeCamera", Show());
        Assert.DoesNotContain("RealidadeAumentada", Show());
        Do("click ScreenSettingsGame.OnClickBack", "click ScreenRoom.OnClickMaster");
        AssertShows("TESTER01 É O HERÓI");
        Do("click ScreenRoom.OnClickSettings");
        AssertShows("QualidadeCamera");
        var s = UnityEngine.Object.FindObjectOfType<ScreenSettingsGame>();
        Do("click ScreenSettingsGame.OnClickMusic", "click ScreenSettingsGame.OnClickSfx");
        // Muting both channels sets each mixer volume to -80.
        Assert.True(s.audioMixer.GetFloat("volumeBGM", out var bgm) && bgm == -80 && s.audioMixer.GetFloat("volumeSFX", out var sfx) && sfx == -80);
        bool video = SmartFoxVideoChat.WC_VIDEO_ENABLED;
        Do("click ScreenSettingsGame.OnClickAr");
        // The AR button flips the static WC_VIDEO_ENABLED, so the test compares against the value
        // read before the click.
        Assert.Equal(!video, SmartFoxVideoChat.WC_VIDEO_ENABLED);
        // Slider steps map to labels and quality values: 0 gives BAIXA and 40, 2 gives ALTA and
        // 80, and 1 gives MÉDIA and 60. The order ends on the middle step.
        foreach (var (step, text, quality) in new[] { (0, "BAIXA", 40), (2, "ALTA", 80), (1, "MÉDIA", 60) })
        {
            Do("slide ScreenSettingsGame.cameraSlider " + step);
            AssertShows("Quality Text \"" + text + "\"");
            Assert.Equal(quality, SmartFoxVideoChat.WC_QUALITY);
        }
        Do("click ScreenSettingsGame.OnClickBack", "click ScreenRoom.OnClickSettings");
        Engine.Wait(0.1f);
        // The screen is looked up again after reopening instead of reusing s.
        s = UnityEngine.Object.FindObjectOfType<ScreenSettingsGame>();
        Assert.False(s.musicIsOn || s.sfxIsOn);
        // The default of 1 makes a missing key fail the check, so the mute must have been stored
        // as 0.
        Assert.Equal(0f, PlayerPrefs.GetFloat("volumeBGM", 1f));
        Do("click ScreenSettingsGame.OnClickMusic");
        Assert.True(s.audioMixer.GetFloat("volumeBGM", out bgm) && bgm == 0);
        Do("click ScreenSettingsGame.OnClickComoJogar");
        AssertShows("ScreenTutorial");
        Do("click ScreenTutorial.OnClickBack");
        AssertShows("ScreenSettingsGame");
        Do("click ScreenSettingsGame.OnClickAbandonarPartida");
        AssertShows("ScreenMainMenu");
        // Abandoning returns to the menu and clears the static settingsOn flag.
        Assert.False(ScreenSettingsGame.settingsOn);
    }

    [Fact]
    public void Rules_SlotsFillWithPlayersInOrderThenWaitingSlotsForPendingInvites()
    {
        Owner();
        using var b2 = Free("TESTER02");
        using var b5 = Free("tester05");
        InviteBoth();
        Until(() => Slots == "TESTER01,W,W,-", "two invites wait");
        AcceptsInvite(b5);
        // A player who accepts takes the first slot, ahead of the remaining waiting slot.
        Until(() => Slots == "TESTER01,tester05,W,-", "a player before the waiting slot");
        b5.Ext("exitRoom");
        // After tester05 leaves, only TESTER02's invite is pending, so a single W remains.
        Until(() => Slots == "TESTER01,W,-,-", "a player left: only the pending invite waits");
        Do("click SnippetRoomPlayer#4.OnClickSlot");
        AssertShows("Name Text \"tester05\"");
        Do("click SnippetFriend.OnClickAdd", "click ScreenFriendsPlay.OnClickBack");
        Assert.Equal("TESTER01,W,W,-", Slots);
        // The slot that showed tester05's figure shows the next player's picture.
        using var b3 = Joins("TESTER03");
        // Slot 1 must show both the avatar image's parent and the avatar border once TESTER03
        // fills it.
        Assert.True(Room.players[1].avatarImage.transform.parent.gameObject.activeSelf && Room.players[1].avatarBorder.gameObject.activeSelf);
    }

    [Fact]
    public void Rules_ARefusalFreesTheLastWaitingSlotOnlyWhenNoOtherInviteNeedsIt()
    {
        Owner();
        using var b3 = Joins("TESTER03");
        using var b4 = Joins("TESTER04");
        using var b2 = Free("TESTER02");
        using var b5 = Free("tester05");
        InviteBoth();
        // Only slot 3 is free, so both pending invites share one W.
        Until(() => Slots == "TESTER01,TESTER03,TESTER04,W", "one slot for two invites");
        Refuses(b2);
        // The slot stays while tester05's invite is still pending. The second refusal frees it,
        // and a repeated refusal changes nothing.
        Assert.Equal("TESTER01,TESTER03,TESTER04,W", Slots);
        Refuses(b5);
        Until(() => Slots == "TESTER01,TESTER03,TESTER04,-", "the last refusal frees the slot");
        Refuses(b5);
        Assert.Equal("TESTER01,TESTER03,TESTER04,-", Slots);
    }

    [Fact]
    public void Rules_ReadyMarksFollowTheRoomsListOnEveryPhone()
    {
        Phone("TESTER01", "TEST_PASSWORD_1");
        using var b2 = Host("TESTER02");
        b2.Ext("ready", null, true);
        Accepts(b2);
        // The owner's mark was set before the phone joined, so it must be read from the room's
        // state on joining.
        Until(() => Slots == "TESTER02,TESTER01,-,-" && Ready(0) && !Ready(1), "the owner's mark read on joining");
        Assert.Contains("Ready Button[OnClickReady]", Show());
        Assert.DoesNotContain("Start Button", Show());
        Do("click ScreenRoom.OnClickReady");
        AssertShows("ESPERANDO OS AMIGOS");
        Until(() => Ready(1), "own mark");
        // Reads the room variable "ready" as an array of player names. The bot waits until
        // TESTER01's name is in it.
        ISFSArray Marks() => b2.sfs.LastJoinedRoom.GetVariable("ready").GetSFSArrayValue();
        b2.Until(() => Enumerable.Range(0, Marks().Count).Any(i => Marks().GetUtfString(i) == "TESTER01"));
        using var b3 = Joins("TESTER03");
        Assert.True(Ready(0) && Ready(1) && !Ready(2));
        b2.Ext("exitRoom");
        // Once TESTER02 leaves, the names shift up a slot and the marks move with them: TESTER01
        // keeps its mark in slot 0, and TESTER03 in slot 1 has none.
        Until(() => Slots == "TESTER01,TESTER03,-,-" && Ready(0) && !Ready(1), "marks follow the names");
        Do("click ScreenRoom.OnClickReady");
        AssertShows("PRONTO PARA JOGAR");
        Until(() => !Ready(0), "own mark off");
    }

    [Fact]
    public void Rules_StartChecksPlayersThenHeroThenReadyOthers()
    {
        Owner();
        Do("click ScreenRoom.OnClickStart");
        // The start checks run in order: at least two players, then a hero, then the others' ready
        // marks.
        Popup("É preciso ter no mínimo 2 jogadores pra começar a partida");
        using var b2 = Joins("TESTER02");
        Do("click ScreenRoom.OnClickStart");
        Popup("Ainda não há nenhum herói na partida");
        b2.Ext("master", null, true);
        AssertShows("TESTER02 É O HERÓI");
        using var b3 = Joins("TESTER03");
        b3.Ext("ready", null, true);
        Until(() => Ready(2), "TESTER03 ready");
        Do("click ScreenRoom.OnClickStart");
        AssertShows("Nem todos os jogadores marcaram");
        // Choosing No keeps the room open, and after half a second b2 has received no start reply.
        Do("click PopupMessage.OnClickNo");
        Engine.Wait(0.5f);
        Assert.DoesNotContain(b2.replies, r => r.Key == "start");
        Assert.Contains("ScreenRoom", Show());
        b2.Ext("ready", null, true);
        Until(() => Ready(1), "TESTER02 ready");
        Do("click ScreenRoom.OnClickStart");
        // With both others ready, the test clicks nothing more after start and expects b2's start
        // reply and then the game scene.
        b2.Reply("start");
        AssertShows("GameManager");
    }
}
