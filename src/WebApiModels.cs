/// <summary>
/// Holds plain data for web API and Facebook exchanges: a OneSignal id per user, offline room
/// invites, friend lookups, codes, friend status values, and a page of Facebook friends with the
/// link to the next page.
/// </summary>
public class OneSignalMessageModel
{
    public string idOneSignal;
    public int idUsuario;
}

public class OfflineInvite
{
    public int id;
    public int idUser;
    public string nameUser;
    public int idUserInvited;
    public string nameUserInvited;
    public string roomName;
}

public class GetFriendDetailsParams
{
    public int id;
}

public class Code
{
    public string code;
}

public class CodeMessage
{
    public string code;
    public int idUser;
}

public enum FriendStatusType { Pending, Online, Offline, WaitingResponse, Facebook }

public class FacebookFriend
{
    public string id;
}

public class FacebookFriendsData
{
    public FacebookFriend[] data;
    public Paging paging;

    public class Paging
    {
        public string next;
    }
}

public class FacebookRawResultData
{
    public FacebookFriendsData friends;
}
