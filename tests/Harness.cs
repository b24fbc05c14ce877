using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the game in-process the way a player does through the console, against the stand-in servers.
public static class Harness
{
    static bool serversUp;
    public static int WebPort = Port("TEST_WEB_PORT", 18080), GamePort = Port("TEST_GAME_PORT", 19933);

    static int Port(string name, int def) { int p; return int.TryParse(Environment.GetEnvironmentVariable(name), out p) ? p : def; }

    // Starts the servers once, pointing the game's config at them; every call reloads the seeded store.
    public static void Servers()
    {
        if (!serversUp)
        {
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + WebPort);
            foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), "*sfsEvrivoConfig.json"))
                File.WriteAllText(f, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(f), "\"ServerPort\":\\d+", "\"ServerPort\":" + GamePort));
            ServerHost.Start(WebPort, GamePort);
            serversUp = true;
        }
        Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
    }

    // A fresh phone: its own device folder (or `data`, the folder of a phone started again), the given Facebook account
    // signed out, the Login scene loaded; `intro` false: the start screen shows as when it is shown again.
    public static void Start(string fbAccount = null, bool servers = true, string data = null, bool intro = true)
    {
        if (servers) Servers();
        Environment.SetEnvironmentVariable("GAME_DATA", data ?? Directory.CreateTempSubdirectory("game").FullName);
        Environment.SetEnvironmentVariable("FB_ACCOUNT", fbAccount);
        Facebook.Unity.FB.LogOut();
        Program.Register();
        Engine.Reset();
        foreach (var f in typeof(Globals).GetFields())
            f.SetValue(null, f.FieldType == typeof(string) ? string.Empty : f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        Globals.roomUsersNames = new List<string>();
        ScreenLoginMode.showAnim = intro;
        ScreenMainMenu.IsAbandon = false;
        Evrivo.ScreenSettingsGame.settingsOn = false;
        VersionController.versionConfig = null;
        SceneManager.LoadScene("Login");
        Engine.Wait(0.3f);
    }

    public static string Show() => Engine.Command("show");

    // Runs console commands as the console does, one a frame, failing on an error.
    public static void Do(params string[] commands)
    {
        foreach (var c in commands)
        {
            Engine.Frame();     // the console takes one command a frame
            var r = Engine.Command(c);
            Assert.False(r.StartsWith("error"), c + ": " + r);
        }
    }

    // Lets the frames run until `show` holds the text.
    public static bool WaitFor(string text, float seconds = 10f)
    {
        for (var t = 0f; t < seconds; t += 0.2f)
        {
            if (Show().Contains(text)) return true;
            Engine.Wait(0.2f);
        }
        return Show().Contains(text);
    }

    public static void AssertShows(string text, float seconds = 10f) => Assert.True(WaitFor(text, seconds), "not on screen: " + text + "\n" + Show());

    // Waits for the start screen's intro to let clicks through.
    public static void Login(string nick, string password)
    {
        for (var t = 0f; Engine.Command("click ScreenLoginMode.OnClickLoginEmail").StartsWith("error") && t < 5f; t += 0.2f) Engine.Wait(0.2f);
        Engine.Wait(0.2f);
        Do("type ScreenLogin.inputLoginNickname " + nick, "type ScreenLogin.inputLoginPassword " + password, "click ScreenLogin.OnClickLogin");
        AssertShows("ScreenMainMenu");
    }
}

// A second player: a game-server client of the test's own, logged in with a seeded account's token.
public class Bot : IDisposable
{
    public SmartFox sfs = new SmartFox();
    public List<string> events = new List<string>();
    public List<KeyValuePair<string, ISFSObject>> replies = new List<KeyValuePair<string, ISFSObject>>();

    public Bot(string nick)
    {
        foreach (var type in new[] { SFSEvent.CONNECTION, SFSEvent.LOGIN, SFSEvent.ROOM_JOIN, SFSEvent.USER_ENTER_ROOM, SFSEvent.USER_EXIT_ROOM, SFSEvent.ROOM_VARIABLES_UPDATE, SFSBuddyEvent.BUDDY_LIST_INIT, SFSBuddyEvent.BUDDY_ADD, SFSBuddyEvent.BUDDY_REMOVE, SFSBuddyEvent.BUDDY_ONLINE_STATE_UPDATE, SFSBuddyEvent.BUDDY_VARIABLES_UPDATE })
            sfs.AddEventListener(type, e => events.Add(e.Type));
        sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e => replies.Add(new KeyValuePair<string, ISFSObject>((string)e.Params["cmd"], (ISFSObject)e.Params["params"])));
        sfs.Connect("127.0.0.1", Harness.GamePort);
        Until(() => events.Contains("connection"));
        var data = new SFSObject();
        data.PutText("Token", Store.ByNickname(nick).Token);
        sfs.Send(new LoginRequest(Store.ByNickname(nick).Nickname, string.Empty, "Evrivo", data));
        Until(() => events.Contains("login"));
        sfs.Send(new Sfs2X.Requests.Buddylist.InitBuddyListRequest());
        Until(() => events.Contains("buddyListInit"));
    }

    public void Ext(string cmd, ISFSObject obj = null, bool toRoom = false) => sfs.Send(new ExtensionRequest(cmd, obj ?? new SFSObject(), toRoom ? sfs.LastJoinedRoom : null));

    // Runs the game's frames and this client's events until the condition holds.
    public void Until(Func<bool> condition, float seconds = 10f)
    {
        for (var t = 0f; t < seconds && !condition(); t += 0.1f)
        {
            Engine.Wait(0.1f);
            sfs.ProcessEvents();
        }
        Assert.True(condition(), "the second player waited in vain; events: " + string.Join(",", events));
    }

    public ISFSObject Reply(string cmd, float seconds = 10f)
    {
        Until(() => replies.Any(r => r.Key == cmd), seconds);
        return replies.Last(r => r.Key == cmd).Value;
    }

    public void Dispose() => sfs.Disconnect();
}
