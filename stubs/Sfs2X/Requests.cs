// Stand-in for the Sfs2X game-server client: the requests the game sends, each one JSON line to the game server.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Requests
{
    public interface IRequest { }

    public abstract class BaseRequest : IRequest
    {
        internal JObject Message { get; private set; }
        protected BaseRequest(string type, object content = null)
        {
            Message = content == null ? new JObject() : JObject.FromObject(content);
            Message["t"] = type;
        }
        internal static JObject Vars(IEnumerable<Variable> vars)
        {
            var j = new JObject();
            foreach (var v in vars) j[v.Name] = SFSWire.Encode(v.Value);
            return j;
        }
    }

    public class LoginRequest : BaseRequest
    {
        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
            : base("login", new { u = userName, p = password, z = zoneName, d = SFSWire.ToJson(parameters) }) { }
    }

    public class LeaveRoomRequest : BaseRequest
    {
        /// <summary>
        /// A null room goes out as a null id for the server to resolve, whereas Sfs2X falls back to
        /// the last joined room on the client, as it also does for SetRoomVariablesRequest.
        /// </summary>
        public LeaveRoomRequest(Room room) : base("leave", new { r = room?.Id }) { }
    }

    public class ExtensionRequest : BaseRequest
    {
        // useUDP: this server offers no UDP, so the message always goes over the TCP line.
        public ExtensionRequest(string extCmd, ISFSObject parameters, Room room = null, bool useUDP = false)
            : base("ext", new { c = extCmd, p = SFSWire.ToJson(parameters), r = room?.Id }) { }
    }

    public class SetRoomVariablesRequest : BaseRequest
    {
        public SetRoomVariablesRequest(List<RoomVariable> roomVariables, Room room = null)
            : base("rv", new { v = Vars(roomVariables), r = room?.Id }) { }
    }
}

namespace Sfs2X.Requests.Buddylist
{
    public class InitBuddyListRequest : BaseRequest
    {
        public InitBuddyListRequest() : base("bl") { }
    }

    public class SetBuddyVariablesRequest : BaseRequest
    {
        public SetBuddyVariablesRequest(List<BuddyVariable> buddyVariables) : base("bv", new { v = Vars(buddyVariables) }) { }
    }
}
