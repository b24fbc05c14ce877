// Stand-in for the Sfs2X game-server client: users, rooms, buddies and their variables, as the server sends them.
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;

namespace Sfs2X.Entities.Variables
{
    public interface Variable
    {
        string Name { get; }
        object Value { get; }
        bool IsNull();
        bool GetBoolValue();
        int GetIntValue();
        double GetDoubleValue();
        string GetStringValue();
        ISFSArray GetSFSArrayValue();
    }
    public interface UserVariable : Variable { }
    public interface RoomVariable : UserVariable { }
    public interface BuddyVariable : Variable { }

    public class SFSUserVariable : UserVariable
    {
        public string Name { get; private set; }
        public object Value { get; private set; }
        public SFSUserVariable(string name, object val) { Name = name; Value = val; }
        public bool IsNull() { return Value == null; }
        public bool GetBoolValue() { return (bool)Value; }
        public int GetIntValue() { return (int)Value; }
        public double GetDoubleValue() { return (double)Value; }
        public string GetStringValue() { return (string)Value; }
        public ISFSArray GetSFSArrayValue() { return (ISFSArray)Value; }
    }
    public class SFSRoomVariable : SFSUserVariable, RoomVariable
    {
        public SFSRoomVariable(string name, object val) : base(name, val) { }
    }
    public class SFSBuddyVariable : SFSUserVariable, BuddyVariable
    {
        public SFSBuddyVariable(string name, object val) : base(name, val) { }
    }
}

namespace Sfs2X.Entities
{
    using Sfs2X.Entities.Variables;

    public interface User
    {
        int Id { get; }
        string Name { get; }
        bool IsItMe { get; }
        UserVariable GetVariable(string name);
    }

    public class SFSUser : User
    {
        internal Dictionary<string, object> vars = new Dictionary<string, object>();
        public int Id { get; internal set; }
        public string Name { get; internal set; }
        public bool IsItMe { get; internal set; }
        public UserVariable GetVariable(string name) { return vars.TryGetValue(name, out object v) ? new SFSUserVariable(name, v) : null; }
    }

    public interface Room
    {
        int Id { get; }
        string Name { get; }
        List<User> UserList { get; }
        int UserCount { get; }
        bool ContainsVariable(string name);
        RoomVariable GetVariable(string name);
    }

    public class SFSRoom : Room
    {
        internal Dictionary<string, object> vars = new Dictionary<string, object>();
        internal List<User> users = new List<User>();
        public int Id { get; internal set; }
        public string Name { get; internal set; }
        public List<User> UserList => users.ToList();
        public int UserCount => users.Count;
        public bool ContainsVariable(string name) { return vars.ContainsKey(name); }
        public RoomVariable GetVariable(string name) { return vars.TryGetValue(name, out object v) ? new SFSRoomVariable(name, v) : null; }
    }

    public interface Buddy
    {
        string Name { get; }
        bool IsOnline { get; }
        BuddyVariable GetVariable(string name);
        List<BuddyVariable> GetOfflineVariables();
    }

    public class SFSBuddy : Buddy
    {
        internal Dictionary<string, object> vars = new Dictionary<string, object>();
        public string Name { get; internal set; }
        public bool IsOnline { get; internal set; }
        public BuddyVariable GetVariable(string name) { return vars.TryGetValue(name, out object v) ? new SFSBuddyVariable(name, v) : null; }
        // Names starting with "$" are the ones kept while the buddy is offline.
        public List<BuddyVariable> GetOfflineVariables()
        {
            return vars.Where(kv => kv.Key.StartsWith("$")).Select(kv => (BuddyVariable)new SFSBuddyVariable(kv.Key, kv.Value)).ToList();
        }
    }
}
