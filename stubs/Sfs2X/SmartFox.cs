// Stand-in for the Sfs2X game-server client: SmartFox over TCP (one JSON object a line); events queue on the read thread and ProcessEvents dispatches them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

namespace Sfs2X.Core
{
    public class BaseEvent
    {
        public string Type { get; private set; }
        public IDictionary Params { get; private set; }
        public BaseEvent(string type, IDictionary args) { Type = type; Params = args; }
    }

    public class SFSEvent : BaseEvent
    {
        public const string CONNECTION = "connection", CONNECTION_LOST = "connectionLost", LOGIN = "login", LOGIN_ERROR = "loginError",
            UDP_INIT = "udpInit", ROOM_JOIN = "roomJoin", USER_ENTER_ROOM = "userEnterRoom", USER_EXIT_ROOM = "userExitRoom",
            ROOM_VARIABLES_UPDATE = "roomVariablesUpdate", EXTENSION_RESPONSE = "extensionResponse";
        public SFSEvent(string type, IDictionary args) : base(type, args) { }
    }

    public class SFSBuddyEvent : BaseEvent
    {
        public const string BUDDY_LIST_INIT = "buddyListInit", BUDDY_ADD = "buddyAdd", BUDDY_REMOVE = "buddyRemove",
            BUDDY_ONLINE_STATE_UPDATE = "buddyOnlineStateUpdate", BUDDY_VARIABLES_UPDATE = "buddyVariablesUpdate";
        public SFSBuddyEvent(string type, IDictionary args) : base(type, args) { }
    }

    public delegate void EventListenerDelegate(BaseEvent evt);
}

namespace Sfs2X.Entities.Managers
{
    public class SFSBuddyManager
    {
        public List<Buddy> BuddyList { get; internal set; } = new List<Buddy>();
        internal List<BuddyVariable> MyVariables = new List<BuddyVariable>();
    }
}

namespace Sfs2X
{
    using Sfs2X.Entities.Managers;

    public class SmartFox
    {
        readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
        readonly Queue<JObject> inbox = new Queue<JObject>();
        TcpClient tcp;
        StreamWriter writer;
        volatile bool connected;
        readonly Dictionary<int, SFSRoom> rooms = new Dictionary<int, SFSRoom>();

        public bool IsConnected => connected;
        public bool UdpAvailable { get; private set; }
        public bool UdpInited { get; private set; }
        public User MySelf { get; private set; }
        public List<Room> JoinedRooms { get; private set; } = new List<Room>();
        public Room LastJoinedRoom { get; private set; }
        public SFSBuddyManager BuddyManager { get; private set; } = new SFSBuddyManager();

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            listeners[eventType] = listeners.TryGetValue(eventType, out var d) ? d + listener : listener;
        }
        public void RemoveAllEventListeners() { listeners.Clear(); }

        public void Connect(string host, int port)
        {
            if (tcp != null) return;
            var client = tcp = new TcpClient();
            new Thread(() =>
            {
                StreamReader reader;
                try
                {
                    client.Connect(host, port);
                    var stream = client.GetStream();
                    reader = new StreamReader(stream, Encoding.UTF8);
                    writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                    connected = true;
                }
                catch (Exception)
                {
                    if (tcp == client) tcp = null;
                    Enqueue(new JObject { ["e"] = SFSEvent.CONNECTION, ["ok"] = false });
                    return;
                }
                Enqueue(new JObject { ["e"] = SFSEvent.CONNECTION, ["ok"] = true });
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null) Enqueue(SFSWire.Parse(line));
                }
                catch (Exception) { }
                if (tcp == client)
                {
                    connected = false;
                    tcp = null;
                    Enqueue(new JObject { ["e"] = SFSEvent.CONNECTION_LOST, ["reason"] = "unknown" });
                }
            }) { IsBackground = true, Name = "SmartFox" }.Start();
        }

        // A manual disconnect raises no event, like closing the app.
        public void Disconnect()
        {
            // Sfs2X itself reports a manual disconnect through CONNECTION_LOST with the reason
            // "manual"; this stub queues nothing and empties the inbox instead.
            var client = tcp;
            tcp = null;
            connected = false;
            client?.Close();
            lock (inbox) inbox.Clear();
            rooms.Clear();
            JoinedRooms = new List<Room>();
            LastJoinedRoom = null;
            MySelf = null;
            BuddyManager = new SFSBuddyManager();
        }

        /// <summary>
        /// The host and port are ignored, and only a "udp" message goes out on the TCP line,
        /// whereas Sfs2X opens a UDP channel to the given address.
        /// </summary>
        public void InitUDP(string udpHost, int udpPort) { Send("udp", new JObject()); }

        public void Send(IRequest request) { Send(null, ((BaseRequest)request).Message); }

        void Send(string type, JObject msg)
        {
            if (type != null) msg["t"] = type;
            var w = writer;
            if (!connected || w == null) return;
            try { lock (w) w.WriteLine(msg.ToString(Formatting.None)); }
            catch (Exception) { }
        }

        void Enqueue(JObject msg) { lock (inbox) inbox.Enqueue(msg); }

        public void ProcessEvents()
        {
            while (true)
            {
                JObject m;
                lock (inbox)
                {
                    if (inbox.Count == 0) return;
                    m = inbox.Dequeue();
                }
                string type = (string)m["e"];
                var args = Apply(type, m);
                if (args != null && listeners.TryGetValue(type, out var d) && d != null)
                    d(type.StartsWith("buddy") ? new SFSBuddyEvent(type, args) : (BaseEvent)new SFSEvent(type, args));
            }
        }

        // Updates the client's view of users, rooms and buddies from one server message; returns the event's Params.
        Hashtable Apply(string type, JObject m)
        {
            SFSRoom room = m["r"] != null && m["r"].Type == JTokenType.Integer ? rooms.GetValueOrDefault((int)m["r"]) : null;
            switch (type)
            {
                case SFSEvent.CONNECTION:
                    return new Hashtable { ["success"] = (bool)m["ok"] };
                case SFSEvent.CONNECTION_LOST:
                    Disconnect();
                    return new Hashtable { ["reason"] = (string)m["reason"] };
                case SFSEvent.LOGIN:
                    MySelf = ReadUser(m["u"]);
                    // "data" is always an empty SFSObject in this stub, while in Sfs2X it carries
                    // whatever extra data the server-side login sends back.
                    return new Hashtable { ["user"] = MySelf, ["data"] = new SFSObject() };
                case SFSEvent.LOGIN_ERROR:
                    return new Hashtable { ["errorMessage"] = (string)m["m"], ["errorCode"] = (int)m["c"] };
                case SFSEvent.UDP_INIT:
                    UdpAvailable = UdpInited = (bool)m["ok"];
                    return new Hashtable { ["success"] = UdpInited };
                case SFSEvent.ROOM_JOIN:
                    var j = m["room"];
                    room = rooms[(int)j["i"]] = new SFSRoom { Id = (int)j["i"], Name = (string)j["n"], vars = ReadVars(j["v"]) };
                    room.users = j["u"].Select(u => (User)ReadUser(u)).ToList();
                    JoinedRooms.RemoveAll(x => x.Id == room.Id);
                    JoinedRooms.Add(room);
                    LastJoinedRoom = room;
                    return new Hashtable { ["room"] = room };
                case SFSEvent.USER_ENTER_ROOM:
                case SFSEvent.USER_EXIT_ROOM:
                    if (room == null) return null;
                    var user = ReadUser(m["u"]);
                    room.users.RemoveAll(x => x.Id == user.Id);
                    if (type == SFSEvent.USER_ENTER_ROOM) room.users.Add(user);
                    else if (user.IsItMe)
                    {
                        rooms.Remove(room.Id);
                        JoinedRooms.Remove(room);
                        LastJoinedRoom = JoinedRooms.LastOrDefault();
                    }
                    return new Hashtable { ["user"] = user, ["room"] = room };
                case SFSEvent.ROOM_VARIABLES_UPDATE:
                    if (room == null) return null;
                    var changed = ReadVars(m["v"]);
                    foreach (var kv in changed)
                        if (kv.Value == null) room.vars.Remove(kv.Key); else room.vars[kv.Key] = kv.Value;
                    return new Hashtable { ["room"] = room, ["changedVars"] = changed.Keys.ToList() };
                case SFSEvent.EXTENSION_RESPONSE:
                    return new Hashtable { ["cmd"] = (string)m["c"], ["params"] = SFSWire.FromJson((JObject)m["p"]), ["room"] = room };
                case SFSBuddyEvent.BUDDY_LIST_INIT:
                    BuddyManager.BuddyList = m["b"].Select(b => (Buddy)ReadBuddy(b)).ToList();
                    BuddyManager.MyVariables = ReadVars(m["v"]).Select(kv => (BuddyVariable)new SFSBuddyVariable(kv.Key, kv.Value)).ToList();
                    return new Hashtable { ["buddyList"] = BuddyManager.BuddyList, ["myVariables"] = BuddyManager.MyVariables };
                case SFSBuddyEvent.BUDDY_ADD:
                case SFSBuddyEvent.BUDDY_REMOVE:
                case SFSBuddyEvent.BUDDY_ONLINE_STATE_UPDATE:
                case SFSBuddyEvent.BUDDY_VARIABLES_UPDATE:
                    if (m["b"] == null)
                        return new Hashtable { ["buddy"] = null, ["isItMe"] = true };
                    var buddy = ReadBuddy(m["b"]);
                    int at = BuddyManager.BuddyList.FindIndex(x => x.Name == buddy.Name);
                    if (type == SFSBuddyEvent.BUDDY_REMOVE) { if (at >= 0) BuddyManager.BuddyList.RemoveAt(at); }
                    else if (at >= 0) BuddyManager.BuddyList[at] = buddy;
                    else if (type == SFSBuddyEvent.BUDDY_ADD) BuddyManager.BuddyList.Add(buddy);
                    return new Hashtable { ["buddy"] = buddy, ["isItMe"] = false };
            }
            return new Hashtable();
        }

        SFSUser ReadUser(JToken j)
        {
            int id = (int)j["i"];
            return new SFSUser { Id = id, Name = (string)j["n"], IsItMe = MySelf == null || MySelf.Id == id, vars = ReadVars(j["v"]) };
        }

        static SFSBuddy ReadBuddy(JToken j)
        {
            return new SFSBuddy { Name = (string)j["n"], IsOnline = (bool)j["o"], vars = ReadVars(j["v"]) };
        }

        static Dictionary<string, object> ReadVars(JToken vars)
        {
            var d = new Dictionary<string, object>();
            if (vars is JObject o)
                foreach (var p in o.Properties()) d[p.Name] = SFSWire.Decode(p.Value);
            return d;
        }
    }
}
