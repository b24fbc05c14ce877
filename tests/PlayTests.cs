/*
 * End-to-end tests of a running match, driving the client through the same harness and checking
 * its scene text. Room logs TESTER01 in and lets bot TESTER02 create a private room with a given
 * audio-frequency room variable and invite the player. The player accepts, the hero role goes to
 * the player or the bot, and the player marks ready; Start then has the bot start the match and
 * waits for phase 1. The bot changes room variables directly and sends extension messages as a
 * second phone, and messages the client sends back are read from the bot's replies by key. Items,
 * arms, ketchup, screenshots and the video/audio fragments are each checked from both ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evrivo;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Harness;
using Object = UnityEngine.Object;

public class PlayTests
{
    static GameManager Gm => Object.FindObjectOfType<GameManager>();
    static EvrivoSFS Sfs => Object.FindObjectOfType<EvrivoSFS>();

    // TESTER02 (the bot) makes a room and invites this phone; the hero is this phone or the bot; the bot starts the match.
    static Bot Room(bool hero, int frequency)
    {
        Harness.Start();
        Login("TESTER01", "TEST_PASSWORD_1");
        var bot = new Bot("TESTER02");
        // The bot waits until the client's own connection has a logged-in user before creating the
        // room.
        bot.Until(() => Sfs.sfs?.MySelf != null);
        bot.Ext("createPrivate");
        bot.Until(() => bot.events.Contains("roomJoin"));
        // The frequency is set before the invite, so the room already carries it when the player
        // joins.
        SetRV(bot, "vc_audiofrequency", frequency);
        var invite = new SFSObject();
        invite.PutUtfString("n", "TESTER01");
        invite.PutUtfString("r", bot.sfs.LastJoinedRoom.Name);
        bot.Ext("invite", invite);
        AssertShows("QUER JOGAR?");
        Do("click PopupMessage.OnClickYes");
        AssertShows("ScreenRoom");
        // Unqualified Start would resolve to this class's Start(Bot), which hides the harness
        // method, so that one is called as Harness.Start.
        if (hero) Do("click ScreenRoom.OnClickMaster"); else bot.Ext("master", null, true);
        AssertShows("É O HERÓI");
        Do("click ScreenRoom.OnClickReady");
        // The room's "ready" array holds one entry once the player's Ready has reached the server.
        bot.Until(() => bot.sfs.LastJoinedRoom.GetVariable("ready").GetSFSArrayValue().Count == 1);
        return bot;
    }

    /// <summary>
    /// Matches use 8000 Hz audio unless a test asks for another rate.
    /// </summary>
    static Bot Match(bool hero, int frequency = 8000) => Start(Room(hero, frequency));

    static Bot Start(Bot bot)
    {
        bot.Ext("start", null, true);
        AssertShows("GameManager");
        // Phase 1 is the running match; the wait goes through the client's view of the room
        // variable.
        bot.Until(() => Sfs.GetIntRV("phase") == 1);
        return bot;
    }

    /// <summary>
    /// Sets one room variable as the bot, in the room the bot last joined; the client sees it as a
    /// change made by another player.
    /// </summary>
    static void SetRV(Bot bot, string name, object value) =>
        bot.sfs.Send(new SetRoomVariablesRequest(new List<RoomVariable> { new SFSRoomVariable(name, value) }, bot.sfs.LastJoinedRoom));

    /// <summary>
    /// Reads an integer room variable as the bot sees it, which shows whether the client's change
    /// reached the server.
    /// </summary>
    static int BotRV(Bot bot, string name) => bot.sfs.LastJoinedRoom.GetVariable(name).GetIntValue();
    // Waits until the other phone hears that the item turned back at the given speed.
    static void Bounce(Bot bot, Item it, float v) =>
        bot.Until(() => bot.replies.Any(r => r.Key == "u" && r.Value.GetInt("i") == it.itemId && r.Value.GetFloat("v") == v));

    /// <summary>
    /// Builds a new list on every access, so destroyed items do not linger in it.
    /// </summary>
    static List<Item> Items => Object.FindObjectsOfType<Item>().ToList();

    // The hero's gyro that turns every camera to look along the pivot's rotation (GameManager.OnReceiveRotation reversed).
    static string GyroAt(Quaternion look)
    {
        // Solves camera = Euler(90,180,0) * gyro * Euler(0,0,180) for gyro by multiplying both
        // sides by the inverses. The culture-invariant format keeps a dot as the decimal separator
        // in the command.
        var q = Quaternion.Inverse(Quaternion.Euler(90f, 180f, 0f)) * look * Quaternion.Inverse(Quaternion.Euler(0f, 0f, 180f));
        var e = q.eulerAngles;
        return FormattableString.Invariant($"gyro {e.x} {e.y} {e.z}");
    }

    [Fact]
    public void P1_HeroGyroTimerScoreItemsAndLimits()
    {
        using var bot = Match(true);
        Do("gyro -60 30 0");
        // The other phone receives the hero's rotation as Euler angles, so -60 arrives as 300.
        bot.Until(() => bot.replies.Any(r => r.Key == "r" && Math.Abs(r.Value.GetFloat("x") - 300f) < 0.1f && Math.Abs(r.Value.GetFloat("y") - 30f) < 0.1f));
        // The same conversion that GyroAt inverts, applied to the gyro sent above; the camera must
        // match it within 1 degree.
        var expect = Quaternion.Euler(90f, 180f, 0f) * (Quaternion.Euler(-60f, 30f, 0f) * Quaternion.Euler(0f, 0f, 180f));
        Assert.True(Quaternion.Angle(expect, Gm.mainCamera.transform.rotation) < 1f);
        // The timer must have started counting down below the match length, and the label shows
        // the current value.
        bot.Until(() => Sfs.GetIntRV("timer") < GameServer.MatchSeconds && Show().Contains("Timer Text \"" + Sfs.GetIntRV("timer") + "\""));
        // Once spawned, the on-screen items and the room's "items" array agree in count and order
        // of the first id.
        bot.Until(() => Items.Count > 0 && bot.sfs.LastJoinedRoom.GetVariable("items").GetSFSArrayValue().Count == Items.Count);
        var it = Items[0];
        Assert.Equal(it.itemId, bot.sfs.LastJoinedRoom.GetVariable("items").GetSFSArrayValue().GetSFSObject(0).GetInt("i"));
        // With the item's pivot tilted to 9.5 degrees and moving up at 20, the hero's client must
        // turn it back and report -20 in a "u" message.
        it.transform.parent.eulerAngles = new Vector3(9.5f, 0f, 0f);
        it.UpdateSpeedX(20f);
        Bounce(bot, it, -20f);
        SetRV(bot, "score", 40);
        AssertShows("Score Text \"40<size=70>");
    }

    static bool Chip(Item i) => i.type == ItemType.NormalChip || i.type == ItemType.SuperChip;

    [Fact]
    public void P2_TapShootsOnEveryPhoneHeroCollectsFrenzyTakesEveryChip()
    {
        using var bot = Match(true);
        // Up to 8 attempts, stopping as soon as a point is scored. Each attempt aims at a chip
        // twice, because the chip moves between aims, and then taps the centre of a 1080×1920
        // screen.
        for (int n = 0; n < 8 && Sfs.GetIntRV("score") == 0; n++)
        {
            bot.Until(() => Items.Any(Chip), 30f);
            var chip = Items.First(Chip);
            Do(GyroAt(chip.transform.parent.rotation));
            Engine.Wait(0.1f);
            Do(GyroAt(chip.transform.parent.rotation), "tap 540 960");
            var c = bot.Reply("c");
            // The shot sent to the other phone ("c") must point where the camera faces, within 5
            // degrees.
            Assert.True(Vector3.Angle(Gm.mainCamera.transform.forward, new Vector3(c.GetFloat("x"), c.GetFloat("y"), c.GetFloat("z"))) < 5f);
            // Waits until an arm is visibly stretched out (scale z above 2), and then until the
            // shot is over.
            bot.Until(() => Gm.armControllerActive.arms.Any(a => a.meshRoot.localScale.z > 2f));
            Engine.Wait(0.8f);
        }
        AssertShows("Score Text \"" + Sfs.GetIntRV("score") + "<size");
        Assert.NotEqual(0, Sfs.GetIntRV("score"));
        bot.Until(() => Items.Any(Chip), 30f);
        // Button 4 selects the frenzy arms; a single tap must remove every chip present then and
        // add at least 10 points for each one.
        Do("click ArmButtom#4.OnClickArms");
        AssertShows("FrenzyArms SuperArmController");
        Engine.Wait(1f);
        var chips = Items.Where(Chip).ToList();
        int score = Sfs.GetIntRV("score");
        Do("tap 540 960");
        bot.Until(() => chips.All(i => i == null) && Sfs.GetIntRV("score") >= score + 10 * chips.Count);
    }

    [Fact]
    public void P3_ArmButtonsSwitchArmsCountDropsAndDrains()
    {
        using var bot = Match(true);
        // The Mola button starts with three uses.
        AssertShows("Mola ArmButtom Button[OnClickArms]\n      Fill\n      Amount Text \"<size=40>x</size>3\"");
        Do("click ArmButtom#1.OnClickArms");
        AssertShows("MolaArms ArmController");
        Do("click ArmButtom#2.OnClickArms");
        // After the second button, the Mola and Spider counts both read 2.
        AssertShows("x</size>2\"\n    Spider ArmButtom Button[OnClickArms]\n      Fill\n      Amount Text \"<size=40>x</size>2\"");
        // The room must report arm 1 as current and two Mola uses left.
        bot.Until(() => BotRV(bot, "currentarm") == 1 && BotRV(bot, "armcount1") == 2);
        // A drop in count starts a cooldown on the button: the fill starts high and must drain by
        // at least 0.05 over one second.
        var fill = Gm.armsButton[ArmType.Mola].fill.fillAmount;
        Assert.InRange(fill, 0.8f, 0.99f);
        Engine.Wait(1f);
        Assert.InRange(Gm.armsButton[ArmType.Mola].fill.fillAmount, 0.5f, fill - 0.05f);
        Assert.DoesNotContain("NormalArms", Show());
        Assert.Equal(2, BotRV(bot, "armcount2"));
        Do("click ArmButtom#4.OnClickArms");
        AssertShows("FrenzyArms SuperArmController");
        // Frenzy is one-shot: its button is gone as soon as it is used.
        Assert.DoesNotContain("Frenzy ArmButtom", Show());
        Engine.Wait(1f);
        Do("click ArmButtom#1.OnClickArms");
        AssertShows("x</size>1\"\n    Spider");
        Engine.Wait(1f);
        // Choosing frenzy again after it is used up must be ignored, leaving Mola (arm 1)
        // selected.
        Gm.OnClickArms(Gm.armsController[(int)ArmType.Frenzy]);
        Engine.Wait(0.5f);
        Assert.Equal(1, Sfs.GetIntRV("currentarm"));
        Assert.Contains("MolaArms ArmController", Show());
    }

    [Fact]
    public void P4_KetchupSplatsEveryScreenHeroShakeClearsThem()
    {
        using var bot = Match(true);
        // A shake with no ketchup on screen must not send "shake" to the other phone.
        Do("shake");
        Engine.Wait(0.3f);
        var ketchup = new SFSObject();
        ketchup.PutInt("t", (int)ItemType.Ketchup);
        // The bot spawns a ketchup item; every phone announces the splat with "k" and draws it.
        bot.Ext("i", ketchup, true);
        bot.Reply("k");
        AssertShows("  Ketchup\n");
        Assert.DoesNotContain(bot.replies, r => r.Key == "shake");
        Do("shake");
        // Once ketchup is on screen, the hero's shake is sent as "shake" and clears the splat.
        bot.Reply("shake");
        Engine.Wait(0.5f);
        Assert.DoesNotContain("  Ketchup\n", Show());
    }

    [Fact]
    public void P5_ScreenshotSavedInRoomFolderWithFlashOneAtATime()
    {
        using var bot = Match(true);
        var dir = Path.Combine(Application.persistentDataPath, "Screenshots", bot.sfs.LastJoinedRoom.Name);
        // Two clicks in a row save a single file, because a second screenshot is refused while one
        // is in progress.
        Do("click GameManager.OnClickScreenshot", "click GameManager.OnClickScreenshot");
        float flash = 0f;
        // The flash alpha is sampled 15 times, 0.03 s apart, and its peak is kept; it must go
        // above 0.5 and be back to 0 soon after.
        for (int i = 0; i < 15; i++, Engine.Wait(0.03f)) flash = Math.Max(flash, Gm.flash.color.a);
        Assert.True(flash > 0.5f);
        Assert.Equal(new[] { "Screenshot0.png" }, Directory.GetFiles(dir).Select(Path.GetFileName));
        Engine.Wait(0.1f);
        Assert.Equal(0f, Gm.flash.color.a);
        // A later click adds the next numbered file, Screenshot1.png.
        Do("click GameManager.OnClickScreenshot");
        Assert.Equal(2, Directory.GetFiles(dir).Length);
        Assert.True(File.Exists(Path.Combine(dir, "Screenshot1.png")));
    }

    [Fact]
    public void P6_ModelToggleSettingsPanelAbandonAndDebugCanvas()
    {
        using var bot = Match(true);
        Assert.Contains("  CanvasMaster\n", Show());
        Assert.Contains("Video ScaleToAspect", Show());
        Do("click GameManager.OnClickChangeModel3D");
        // Turning the model off clears "vc_videoenabled" for the room and swaps the video for the
        // 3D level; turning it on again reverses both.
        bot.Until(() => !bot.sfs.LastJoinedRoom.GetVariable("vc_videoenabled").GetBoolValue() && !Show().Contains("Video ScaleToAspect"));
        Assert.Contains("Level\n  Sphere ReverseNormals\n  Sky RandomRotateLoop", Show());
        Assert.Equal(Gm.spriteToggleOff, Gm.toggleHandle.sprite);
        Do("click GameManager.OnClickChangeModel3D");
        AssertShows("Video ScaleToAspect");
        Assert.DoesNotContain("Level", Show());
        Assert.Equal(Gm.spriteToggleOn, Gm.toggleHandle.sprite);
        // Eleven clicks on the debug control hide the master debug canvas.
        for (int i = 0; i < 11; i++) Do("click GameManager.OnClickDebugMaster");
        Assert.DoesNotContain("CanvasMaster", Show());
        Do("click GameManager.OnClickSettings");
        AssertShows("ScreenSettingsGame ScreenSettingsGame");
        Do("tap 540 960");
        Engine.Wait(0.3f);
        // A tap while the settings panel is open must not shoot.
        Assert.DoesNotContain(bot.replies, r => r.Key == "c");
        Do("click ScreenSettingsGame.OnClickBack");
        Assert.DoesNotContain("ScreenSettingsGame", Show());
        Do("click GameManager.OnClickSettings", "click ScreenSettingsGame.OnClickAbandonarPartida");
        AssertShows("ABANDONO");
        Assert.Contains("ScreenMainMenu", Show());
    }

    static SFSObject Part(int frame, int parts, int index, object data, int owner = 0)
    {
        var o = new SFSObject();
        o.PutByte("fi", (byte)frame);
        o.PutInt("p", parts);
        o.PutInt("pi", index);
        o.PutInt("i", owner);
        if (data is float[] f) o.PutFloatArray("d", f); else o.PutByteArray("d", new ByteArray((byte[])data));
        return o;
    }

    static void Send(Bot bot, string cmd, params SFSObject[] parts)
    {
        foreach (var p in parts) bot.Ext(cmd, p, true);
        bot.Until(() => true);
        // Gives the client 0.3 s to process the parts before the caller checks the result.
        Engine.Wait(0.3f);
    }

    /// <summary>
    /// The client plays each sender's audio on an AudioSource named after that sender's user id;
    /// this returns null when there is none.
    /// </summary>
    static AudioSource Voice(Bot bot) => Object.FindObjectsOfType<AudioSource>().FirstOrDefault(a => a.name == "MicrophoneAudio" + bot.sfs.MySelf.Id);

    [Fact]
    public void P7_HeroVideoToTheRoomOthersAudioAtRoomFrequency()
    {
        using var bot = Match(true, 16000);
        bot.Until(() => bot.sfs.LastJoinedRoom.ContainsVariable("vc_aspectratio"));
        // The hero's phone publishes its screen aspect ratio, 1080/1920, and sends a single-part
        // video frame that decodes as an image 128 pixels wide.
        Assert.Equal(1080.0 / 1920.0, bot.sfs.LastJoinedRoom.GetVariable("vc_aspectratio").GetDoubleValue(), 3);
        var v = bot.Reply("v");
        Assert.Equal(1, v.GetInt("p"));
        var picture = new Texture2D(1, 1);
        Assert.True(picture.LoadImage(v.GetByteArray("d").Bytes));
        Assert.Equal(128, picture.width);
        // Two parts of 9000 and 7000 samples join into a 16000-sample clip, one second at the
        // room's 16000 Hz.
        Send(bot, "a", Part(3, 2, 0, new float[9000], bot.sfs.MySelf.Id), Part(3, 2, 1, new float[7000], bot.sfs.MySelf.Id));
        Assert.True(Voice(bot).isPlaying);
        Assert.Equal(16000, Voice(bot).clip.frequency);
        Assert.Equal(16000, Voice(bot).clip.samples);
    }

    [Fact]
    public void P8_PhaseTwoLoadsEndGameOnEveryPhone()
    {
        // A 3-second match reaches phase 2 quickly; the finally block restores the 60-second
        // default for the other tests.
        GameServer.MatchSeconds = 3;
        try
        {
            using var bot = Match(false);
            AssertShows("EndGameController");
            bot.Until(() => BotRV(bot, "phase") == 2);
        }
        finally { GameServer.MatchSeconds = 60; }
    }

    [Fact]
    public void VideoAndAudioPartsReassembleSkippingMissingForeignAndLeftPlayers()
    {
        var bot = Room(false, 8000);
        using (var third = new Bot("TESTER03"))
        {
            var join = new SFSObject();
            join.PutUtfString("r", bot.sfs.LastJoinedRoom.Name);
            third.Ext("joinPrivate", join);
            third.Until(() => third.events.Contains("roomJoin"));
            // A third player's one-part frame creates that player's voice source.
            Send(third, "a", Part(1, 1, 0, new float[50], third.sfs.MySelf.Id));
            Assert.NotNull(Voice(third));
            // Two phones' frames with the same number stay apart, and one's end leaves the other's waiting.
            Send(third, "a", Part(4, 2, 0, new float[10], third.sfs.MySelf.Id));
            Send(bot, "a", Part(4, 2, 0, new float[20], bot.sfs.MySelf.Id), Part(4, 2, 1, new float[5], bot.sfs.MySelf.Id));
            Assert.Equal(25, Voice(bot).clip.samples);
            Send(third, "a", Part(4, 2, 1, new float[7], third.sfs.MySelf.Id));
            Assert.Equal(17, Voice(third).clip.samples);
            third.Ext("exitRoom");
            // When the third player leaves the room, the client removes that player's voice
            // source.
            bot.Until(() => Voice(third) == null);
        }
        using (Start(bot))
        {
            SetRV(bot, "vc_aspectratio", 0.75);
            SetRV(bot, "vc_videoenabled", true);
            var chat = Object.FindObjectOfType<SmartFoxVideoChat>();
            // An aspect ratio of 0.75 sizes the video at 1920 × 1440, since 1920 × 0.75 = 1440.
            bot.Until(() => chat.rawImage.rectTransform.sizeDelta == new Vector2(1920f, 1440f) && chat.videoActivated);
            Assert.Contains("Video ScaleToAspect", Show());
            var tex = new Texture2D(4, 2);
            tex.SetPixels32(Enumerable.Range(0, 8).Select(i => new Color32((byte)(i * 30), 1, 2, 255)).ToArray());
            var data = tex.EncodeToPNG();
            // A 4×2 PNG is split into three slices. Part 1 is first sent under a wrong part count
            // and as a fourth part with index 3, and neither may complete the frame, so the
            // texture stays 8 wide. The proper part 1 completes it as the 4×2 image with identical
            // pixels.
            var cut = new[] { data.Take(10).ToArray(), data.Skip(10).Take(10).ToArray(), data.Skip(20).ToArray() };
            Send(bot, "v", Part(5, 3, 0, cut[0]), Part(5, 3, 2, cut[2]), Part(5, 2, 1, cut[1]), Part(5, 3, 3, cut[1]));
            Assert.Equal(8, chat.rawImage.texture.width);
            Send(bot, "v", Part(5, 3, 1, cut[1]));
            Assert.Equal(4, chat.rawImage.texture.width);
            Assert.Equal(tex.GetPixels32(), ((Texture2D)chat.rawImage.texture).GetPixels32());
            // Audio parts may arrive out of order: part 1 alone plays nothing, and adding part 0
            // gives 20 + 30 = 50 samples.
            Send(bot, "a", Part(9, 2, 1, new float[20], bot.sfs.MySelf.Id));
            Assert.Null(Voice(bot));
            Send(bot, "a", Part(9, 2, 0, new float[30], bot.sfs.MySelf.Id));
            Assert.Equal(50, Voice(bot).clip.samples);
            // The player's own microphone goes to the other phone as "a", tagged with the player's
            // user id.
            var a = bot.Reply("a");
            Assert.Equal(Sfs.sfs.MySelf.Id, a.GetInt("i"));
            Assert.NotEmpty(a.GetFloatArray("d"));
        }
    }

    static SFSObject ItemObj(int id, ItemType t, float x, float v)
    {
        var o = new SFSObject();
        o.PutInt("i", id); o.PutInt("t", (int)t); o.PutFloat("x", x); o.PutFloat("y", 0f); o.PutFloat("v", v); o.PutFloat("h", 0f);
        return o;
    }

    static void Publish(Bot bot, params SFSObject[] items)
    {
        var a = new SFSArray();
        foreach (var i in items) a.AddSFSObject(i);
        SetRV(bot, "items", a);
    }

    /// <summary>
    /// Maps the pivot pitch from 0..360 to -180..180; for example, 350 becomes -10.
    /// </summary>
    static float Pitch(Item i) { var x = i.transform.parent.eulerAngles.x; return x > 180f ? x - 360f : x; }

    [Fact]
    public void ItemsMirrorTheRoomOnlyTheHeroBouncesAndCollectsEachOnce()
    {
        using (var bot = Match(false))
        {
            Publish(bot, ItemObj(1, ItemType.NormalChip, 8f, 20f), ItemObj(2, ItemType.BadChip, -20f, 0f));
            bot.Until(() => Items.Count == 2);
            Engine.Wait(0.5f);
            var chip = Items.First(i => i.itemId == 1);
            // A chip published at pitch 8 and moving at 20 has climbed past 10 half a second
            // later.
            Assert.True(Pitch(chip) > 10f && chip.speed.x == 20f);
            var u = new SFSObject();
            u.PutInt("i", 1); u.PutFloat("v", -20f);
            Send(bot, "u", u);
            // Setting a speed with "u" works by item id; an unknown id (99) must change nothing.
            u.PutInt("i", 99);
            Send(bot, "u", u);
            Assert.Equal(-20f, chip.speed.x);
            // A player who is not the hero cannot collect: both items and a score of 0 remain.
            Do("click Item.Collect");
            Engine.Wait(0.3f);
            Assert.Equal(2, Items.Count);
            Assert.Equal(0, Sfs.GetIntRV("score"));
            Publish(bot, ItemObj(2, ItemType.BadChip, -20f, 0f));
            bot.Until(() => Items.Count == 1 && Items[0].itemId == 2);
        }
        using (var bot = Match(true))
        {
            bot.Until(() => Items.Any(Chip), 30f);
            var chip = Items.First(Chip);
            // A chip just inside the lower edge (-59.5) moving down must be bounced by the hero,
            // reported as +20 and kept near -60.
            chip.transform.parent.eulerAngles = new Vector3(-59.5f, 0f, 0f);
            chip.UpdateSpeedX(-20f);
            Bounce(bot, chip, 20f);
            Assert.InRange(Pitch(chip), -60.01f, -58f);
            var kids = new List<Transform>();
            foreach (Transform k in Gm.cubeGroup) kids.Add(k);
            // Item#n is 1-based and counts the pivots under cubeGroup. A normal chip is worth 10
            // points, the other chip type 30.
            int n = kids.IndexOf(chip.transform.parent) + 1, points = chip.type == ItemType.NormalChip ? 10 : 30;
            Do("click Item#" + n + ".Collect");
            // A second collect of the same item returns an empty result, and the score must rise
            // by the points only once.
            Assert.Equal("", Engine.Command("click Item#" + n + ".Collect"));
            bot.Until(() => BotRV(bot, "score") == points);
            Engine.Wait(0.5f);
            Assert.Equal(points, BotRV(bot, "score"));
        }
    }

    [Fact]
    public void ArmButtonCooldownOnlyOnADropOfMolaOrSpider()
    {
        using var bot = Match(false);
        SetRV(bot, "armcount1", 2);
        SetRV(bot, "armcount2", 5);
        SetRV(bot, "armcount3", 1);
        bot.Until(() => Sfs.GetIntRV("armcount3") == 1);
        Engine.Wait(0.2f);
        // Only the Mola count drops here (from the 3 it starts with), so only its button shows a
        // cooldown; the Spider and Bionico fills stay at 0.
        Assert.InRange(Gm.armsButton[ArmType.Mola].fill.fillAmount, 0.9f, 0.999f);
        Assert.Equal(0f, Gm.armsButton[ArmType.Spider].fill.fillAmount);
        Assert.Equal(0f, Gm.armsButton[ArmType.Bionico].fill.fillAmount);
        // A count of 0 removes the Spider button and leaves its fill full; the remaining buttons
        // show Mola ×2 and then Bionico ×1.
        SetRV(bot, "armcount2", 0);
        bot.Until(() => !Show().Contains("Spider ArmButtom"));
        Assert.Equal(1f, Gm.armsButton[ArmType.Spider].fill.fillAmount);
        Assert.Contains("Amount Text \"<size=40>x</size>2\"\n    Bionico ArmButtom Button[OnClickArms]\n      Fill\n      Amount Text \"<size=40>x</size>1\"", Show());
    }
}
