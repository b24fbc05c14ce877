// Stand-in for the game server (Sfs2X): the private rooms, their variables and the match loop.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class GameServer
{
    static JObject RoomJson(Room r) => new JObject { ["i"] = r.Id, ["n"] = r.Name, ["u"] = new JArray(r.Users.Select(u => u.User)), ["v"] = r.Vars };

    // The new room's roomJoin goes out before the old room's userExitRoom (replay and accepted invites rely on it).
    static void Join(Conn c, Room room)
    {
        var old = c.Room;
        if (!room.Users.Contains(c))
        {
            foreach (var u in room.Users) u.Send(new JObject { ["e"] = "userEnterRoom", ["r"] = room.Id, ["u"] = c.User });
            room.Users.Add(c);
        }
        c.Room = room;
        c.Send(new JObject { ["e"] = "roomJoin", ["room"] = RoomJson(room) });
        if (old != null && old != room) Leave(c, old);
    }

    static void Leave(Conn c, Room room)
    {
        foreach (var u in room.Users) u.Send(new JObject { ["e"] = "userExitRoom", ["r"] = room.Id, ["u"] = c.User });
        room.Users.Remove(c);
        if (c.Room == room) c.Room = null;
        if (room.Users.Count == 0) { rooms.Remove(room.Name); return; }
        var ch = new JObject();
        var ready = (JArray)room.Vars["ready"][1];
        if (ready.Any(x => (string)x[1] == c.Name)) ch["ready"] = T("arr", new JArray(ready.Where(x => (string)x[1] != c.Name)));
        if (room.Str("owner") == c.Name) ch["owner"] = S(room.Users[0].Name);
        if (room.Str("master") == c.Name)
        {
            // The hero left the match: it is over for everyone (they see the abandon notice).
            if (room.Int("phase") == 1)
            {
                foreach (var u in room.Users.ToList()) Leave(u, room);
                return;
            }
            ch["master"] = S("");
        }
        SetVars(room, ch);
    }

    static void SetVars(Room room, JObject ch)
    {
        if (!ch.HasValues) return;
        foreach (var p in ch.Properties())
            if ((string)p.Value[0] == "null") room.Vars.Remove(p.Name); else room.Vars[p.Name] = p.Value.DeepClone();
        foreach (var u in room.Users) u.Send(new JObject { ["e"] = "roomVariablesUpdate", ["r"] = room.Id, ["v"] = ch });
    }

    static void ToRoom(Room room, string cmd, JObject p, Conn except = null)
    {
        foreach (var u in room.Users) if (u != except) Ext(u, cmd, p);
    }

    static void RoomCommand(Conn c, Room room, string cmd, JObject p)
    {
        bool owner = room.Str("owner") == c.Name, playing = room.Int("phase") == 1;
        var ch = new JObject();
        switch (cmd)
        {
            case "ready":
                var ready = (JArray)room.Vars["ready"][1];
                var names = ready.Select(x => (string)x[1]).Where(n => n != c.Name).ToList();
                if (names.Count == ready.Count) names.Add(c.Name);
                ch["ready"] = T("arr", new JArray(names.Select(S)));
                break;
            case "master":
                if (room.Str("master") == "") ch["master"] = S(c.Name);
                break;
            case "kick":
                var target = room.Users.FirstOrDefault(u => u.Name == (string)P(p, "p"));
                if (owner && target != null && target != c) Leave(target, room);
                break;
            case "start":
                if (!owner || room.Int("phase") != 0) return;
                SetVars(room, new JObject { ["phase"] = I(1), ["timer"] = I(MatchSeconds), ["score"] = I(0), ["items"] = T("arr", new JArray()) });
                ToRoom(room, "start", null);
                break;
            case "c":
                // Each shot goes to every phone, fired alternately by the left ("a" true) and the right arm.
                p["a"] = B(room.LeftArm = !room.LeftArm);
                ToRoom(room, "c", p);
                break;
            case "r":
            case "u":
            case "shake":
            case "v":
            case "a":
                ToRoom(room, cmd, p, c);
                break;
            case "i":
                if (!playing) return;
                int score = room.Int("score");
                switch ((int?)P(p, "t") ?? 0)
                {
                    case 0: ch["score"] = I(score + 10); break;
                    case 1: ch["score"] = I(Math.Max(0, score - 10)); break;
                    case 2: ch["score"] = I(score + 30); break;
                    case 3: ch["timer"] = I(room.Int("timer") + 5); break;
                    case 4: ch["timer"] = I(Math.Max(1, room.Int("timer") - 5)); break;
                    case 5: ToRoom(room, "k", null); break;
                    case 6: string arm = "armcount" + rnd.Next(1, 5); ch[arm] = I(room.Int(arm) + 1); break;
                }
                break;
            case "ca":
                int type = (int?)P(p, "a") ?? 0;
                string key = "armcount" + type;
                if (!playing || type < 1 || type > 4 || room.Int(key) <= 0) return;
                ch[key] = I(room.Int(key) - 1);
                ch["currentarm"] = I(type);
                room.ArmTime = ArmSeconds;
                break;
        }
        SetVars(room, ch);
    }

    // Once a second: the clock of every match, the arm in use running out, new items for the hero's phone.
    static void Tick()
    {
        foreach (var room in rooms.Values.ToList())
        {
            if (room.Int("phase") != 1) continue;
            int timer = room.Int("timer") - 1;
            var ch = new JObject { ["timer"] = I(timer) };
            if (room.ArmTime > 0 && --room.ArmTime == 0) ch["currentarm"] = I(0);
            if (timer <= 0)
            {
                ch["phase"] = I(2);
                int score = room.Int("score");
                lock (Store.Sync) foreach (var u in room.Users) u.Acc.WeeklyPoints += score;
            }
            else if (timer % 2 == 0 && ((JArray)room.Vars["items"][1]).Count < MaxItems)
            {
                int[] bag = { 0, 0, 0, 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6 };
                Ext(room.Master, "ci", new JObject
                {
                    ["i"] = I(++room.NextItem), ["t"] = I(bag[rnd.Next(bag.Length)]),
                    ["x"] = F(rnd.Next(-55, 5)), ["y"] = F(rnd.Next(0, 360)),
                    ["v"] = F(Sign() * rnd.Next(3, 10)), ["h"] = F(Sign() * rnd.Next(5, 20))
                });
            }
            SetVars(room, ch);
        }
    }

    static int Sign() => rnd.Next(2) == 0 ? -1 : 1;
}
