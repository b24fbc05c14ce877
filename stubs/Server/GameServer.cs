// Stand-in for the game server (Sfs2X): zone login, buddy lists, private rooms and the match, over TCP, one JSON object a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    public static int MatchSeconds = 60;
    const int RoomSize = 4, ArmSeconds = 10, MaxItems = 10;

    class Conn
    {
        public TcpClient Tcp;
        public StreamWriter W;
        public Account Acc;
        public int Id;
        public string Name;
        public Room Room;
        public JObject BuddyVars = new JObject();

        public void Send(JObject m)
        {
            try { W.WriteLine(m.ToString(Formatting.None)); } catch (Exception) { }
        }

        public JObject User => new JObject { ["i"] = Id, ["n"] = Name, ["v"] = new JObject { ["avatar"] = S(Acc.Avatar ?? ""), ["idGlobal"] = I(Acc.IdGlobal) } };
    }

    class Room
    {
        public int Id, NextItem, ArmTime;
        public string Name;
        public bool LeftArm;
        public List<Conn> Users = new List<Conn>();
        public JObject Vars = new JObject();
        public int Int(string k) => (int)Vars[k][1];
        public string Str(string k) => (string)Vars[k][1];
        public Conn Master => Users.FirstOrDefault(u => u.Name == Str("master"));
    }

    static readonly object L = new object();
    static TcpListener listener;
    static Timer timer;
    static List<Conn> clients = new List<Conn>();
    static Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    static int nextUser, nextRoom;
    static readonly Random rnd = new Random();

    public static void Start(int port)
    {
        lock (L) { clients = new List<Conn>(); rooms = new Dictionary<string, Room>(); }
        // Listens on the loopback interface only, so only clients on the same machine can connect.
        var l = listener = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var t = l.AcceptTcpClient();
                    var c = new Conn { Tcp = t, W = new StreamWriter(t.GetStream(), new UTF8Encoding(false)) { AutoFlush = true } };
                    lock (L) clients.Add(c);
                    new Thread(() => Read(c)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        timer = new Timer(_ => { lock (L) Tick(); }, null, 1000, 1000);
    }

    public static void Stop()
    {
        listener?.Stop();
        timer?.Dispose();
        lock (L)
        {
            foreach (var c in clients) c.Tcp.Close();
            clients.Clear();
            rooms.Clear();
        }
    }

    static void Read(Conn c)
    {
        try
        {
            var r = new StreamReader(c.Tcp.GetStream(), Encoding.UTF8);
            string line;
            while ((line = r.ReadLine()) != null)
                lock (L)
                {
                    try { Handle(c, Parse(line)); }
                    catch (Exception e) { Console.Error.WriteLine("[GameServer] " + e.Message); }
                }
        }
        catch (Exception) { }
        lock (L) Drop(c);
    }

    static JObject Parse(string line)
    {
        using (var r = new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None })
            return JObject.Load(r);
    }

    static void Drop(Conn c)
    {
        if (!clients.Remove(c)) return;
        if (c.Room != null) Leave(c, c.Room);
        c.Tcp.Close();
        if (c.Acc != null) ToBuddies(c.Acc, "buddyOnlineStateUpdate");
    }

    // Tagged values, as the client's SFSObject writes them.
    static JArray T(string type, JToken v) => new JArray(type, v);
    static JArray I(int v) => T("int", v);
    static JArray S(string v) => T("utf", v);
    static JArray B(bool v) => T("bool", v);
    static JArray F(double v) => T("float", (float)v);
    static JToken P(JObject p, string k) => p[k]?[1];
    static void Put(JObject to, JToken from)
    {
        foreach (var p in ((JObject)from).Properties()) to[p.Name] = p.Value;
    }

    static void Ext(Conn c, string cmd, JObject p = null) =>
        c?.Send(new JObject { ["e"] = "extensionResponse", ["c"] = cmd, ["p"] = p ?? new JObject() });
    static void Error(Conn c, string message) => Ext(c, "e", new JObject { ["e"] = S(message) });

    static void Handle(Conn c, JObject m)
    {
        string t = (string)m["t"];
        if (t == "login") { Login(c, m); return; }
        if (c.Acc == null) return;
        switch (t)
        {
            case "udp":
                // UDP is never set up. Every request gets udpInit with ok false, while
                // SmartFoxServer can open a UDP channel for the client.
                c.Send(new JObject { ["e"] = "udpInit", ["ok"] = false });
                break;
            case "bl":
                Account me = c.Acc;
                List<Account> sent, received, buddies;
                lock (Store.Sync)
                {
                    sent = me.Requests.Select(Store.ByIdGlobal).Where(a => a != null).ToList();
                    received = Store.Accounts.Where(a => a.Requests.Contains(me.IdGlobal)).ToList();
                    buddies = me.Buddies.Select(Store.ByIdGlobal).Where(a => a != null).ToList();
                }
                Ext(c, "init", new JObject { ["s"] = T("arr", new JArray(sent.Select(Info))), ["r"] = T("arr", new JArray(received.Select(Info))) });
                c.Send(new JObject { ["e"] = "buddyListInit", ["b"] = new JArray(buddies.Select(Buddy)), ["v"] = c.BuddyVars });
                break;
            case "bv":
                Put(c.BuddyVars, m["v"]);
                c.Send(new JObject { ["e"] = "buddyVariablesUpdate" });
                ToBuddies(c.Acc, "buddyVariablesUpdate");
                break;
            case "rv":
                if (c.Room != null) SetVars(c.Room, (JObject)m["v"]);
                break;
            case "leave":
                if (c.Room != null) Leave(c, c.Room);
                break;
            case "ext":
                Command(c, (string)m["c"], (JObject)m["p"] ?? new JObject());
                break;
        }
    }

    static void Login(Conn c, JObject m)
    {
        var acc = Store.ByToken((string)m["d"]?["Token"]?[1]);
        if (acc == null || c.Acc != null || (string)m["z"] != "Evrivo")
        {
            c.Send(new JObject { ["e"] = "loginError", ["m"] = "Token inválido", ["c"] = 2 });
            return;
        }
        var old = clients.FirstOrDefault(x => x.Acc == acc);
        if (old != null) Drop(old);
        c.Acc = acc;
        c.Name = acc.Nickname;
        c.Id = ++nextUser;
        c.Send(new JObject { ["e"] = "login", ["u"] = c.User });
        ToBuddies(acc, "buddyOnlineStateUpdate");
    }

    static Conn Online(Account a) => clients.FirstOrDefault(x => x.Acc == a);

    static JArray Info(Account a) => T("obj", new JObject { ["i"] = I(a.IdGlobal), ["n"] = S(a.Nickname), ["a"] = S(a.Avatar ?? "") });

    static JObject Buddy(Account a)
    {
        var on = Online(a);
        var v = new JObject { ["$idGlobal"] = I(a.IdGlobal), ["$avatar"] = S(a.Avatar ?? "") };
        if (on != null) Put(v, on.BuddyVars);
        return new JObject { ["n"] = a.Nickname, ["o"] = on != null, ["v"] = v };
    }

    static void ToBuddies(Account a, string evt)
    {
        List<int> ids;
        lock (Store.Sync) ids = a.Buddies.ToList();
        foreach (var c in clients.Where(x => x.Acc != null && ids.Contains(x.Acc.IdGlobal)))
            c.Send(new JObject { ["e"] = evt, ["b"] = Buddy(a) });
    }

    static void Command(Conn c, string cmd, JObject p)
    {
        Account me = c.Acc, other = null;
        Conn oc = null;
        if (p["n"] != null)
        {
            other = Store.ByNickname((string)P(p, "n"));
            oc = other == null ? null : Online(other);
        }
        switch (cmd)
        {
            case "add":
                if (other == null || other == me) { Error(c, "Jogador não encontrado"); return; }
                bool accept;
                lock (Store.Sync)
                {
                    if (me.Buddies.Contains(other.IdGlobal)) accept = false;
                    else if (accept = other.Requests.Remove(me.IdGlobal))
                    {
                        me.Requests.Remove(other.IdGlobal);
                        me.Buddies.Add(other.IdGlobal);
                        other.Buddies.Add(me.IdGlobal);
                    }
                    else if (!me.Requests.Contains(other.IdGlobal)) me.Requests.Add(other.IdGlobal);
                }
                if (accept)
                {
                    c.Send(new JObject { ["e"] = "buddyAdd", ["b"] = Buddy(other) });
                    oc?.Send(new JObject { ["e"] = "buddyAdd", ["b"] = Buddy(me) });
                }
                else if (me.Requests.Contains(other.IdGlobal))
                {
                    Ext(c, "is", (JObject)Info(other)[1]);
                    Ext(oc, "ir", (JObject)Info(me)[1]);
                }
                else Error(c, other.Nickname + " já é seu amigo");
                break;
            case "remove":
                if (other == null) { Error(c, "Jogador não encontrado"); return; }
                bool request, buddy;
                lock (Store.Sync)
                {
                    request = me.Requests.Remove(other.IdGlobal) | other.Requests.Remove(me.IdGlobal);
                    buddy = me.Buddies.Remove(other.IdGlobal) | other.Buddies.Remove(me.IdGlobal);
                }
                if (request)
                {
                    Ext(c, "f_remove", new JObject { ["i"] = I(other.IdGlobal) });
                    Ext(oc, "f_remove", new JObject { ["i"] = I(me.IdGlobal) });
                }
                if (buddy)
                {
                    c.Send(new JObject { ["e"] = "buddyRemove", ["b"] = Buddy(other) });
                    oc?.Send(new JObject { ["e"] = "buddyRemove", ["b"] = Buddy(me) });
                }
                break;
            case "invite":
                if (oc == null) { Error(c, "Jogador offline"); return; }
                Ext(oc, "invite", new JObject { ["b"] = S(c.Name), ["r"] = S((string)P(p, "r") ?? "") });
                break;
            case "answer":
                Ext(oc, "answer", new JObject { ["i"] = I(me.IdGlobal), ["a"] = B((bool?)P(p, "a") == true) });
                break;
            case "createPrivate":
                var room = new Room { Id = ++nextRoom, Name = "Sala" + nextRoom };
                room.Vars = new JObject
                {
                    ["owner"] = S(c.Name), ["master"] = S(""), ["ready"] = T("arr", new JArray()), ["minimumplayers"] = I(2),
                    ["phase"] = I(0), ["timer"] = I(MatchSeconds), ["score"] = I(0), ["currentarm"] = I(0),
                    ["armcount1"] = I(3), ["armcount2"] = I(2), ["armcount3"] = I(2), ["armcount4"] = I(1),
                    ["leftarm"] = B(true), ["rightarm"] = B(true), ["items"] = T("arr", new JArray()),
                    ["vc_videoenabled"] = B(false), ["vc_audiofrequency"] = I(8000)
                };
                rooms[room.Name] = room;
                Join(c, room);
                break;
            case "joinPrivate":
                rooms.TryGetValue((string)P(p, "r") ?? "", out room);
                if (room == null) Ext(c, "roomnull");
                else if (room.Users.Contains(c)) Join(c, room);
                else if (room.Users.Count >= RoomSize) Ext(c, "full");
                else if (room.Int("phase") != 0) Ext(c, "roomingame");
                else Join(c, room);
                break;
            case "exitRoom":
                if (c.Room != null) Leave(c, c.Room);
                break;
            case "code":
                bool ok = Store.RedeemCode(me, (string)P(p, "code"), out string message);
                Ext(c, "code_r", new JObject { ["success"] = B(ok), ["message"] = S(message), ["code"] = S((string)P(p, "code")) });
                break;
            default:
                if (c.Room != null) RoomCommand(c, c.Room, cmd, p);
                break;
        }
    }
}
