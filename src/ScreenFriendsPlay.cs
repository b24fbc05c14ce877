/*
 * Lists the buddies who can be invited from inside a room, rebuilding the list whenever the buddy
 * list or the joined room's user list changes. Start finds the server component, subscribes to
 * both events and draws once. Configure keeps an online buddy only if they are absent from the
 * last joined room and their inGame variable is present and false, while offline buddies are
 * always listed. The snippets it creates are kept in friends so UpdatePlayerRequest, reached
 * through the static Instance, can find them by global id.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Newtonsoft.Json;
using static Usuario;
using Sfs2X.Requests;

public class ScreenFriendsPlay : MonoBehaviour
{
    public Transform contentFriends;
    public GameObject prefabFriendSnippet;
    public GameObject scrollView;
    public Text textNone;

    [HideInInspector]
    public Evrivo.EvrivoSFS SERVER;

    private List<SnippetFriend> friends = new List<SnippetFriend>();

    /// <summary>
    /// Set in Awake, so the last instance to wake is the one other code reaches.
    /// </summary>
    public static ScreenFriendsPlay Instance { get; private set; }
    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        SERVER = FindObjectOfType<Evrivo.EvrivoSFS>();
        SERVER.OnBuddyListUpdate += UpdateFriendList;
        SERVER.OnRoomUserListUpdate += UpdateRoomPlayersList;

        UpdateFriendList();
    }

    void OnDestroy()
    {
        // SERVER is assigned in Start, so it can still be null if the object is destroyed before
        // Start ran.
        if (SERVER != null)
        {
            SERVER.OnBuddyListUpdate -= UpdateFriendList;
            SERVER.OnRoomUserListUpdate -= UpdateRoomPlayersList;
        }
    }

    /// <summary>
    /// Clears old snippets except any Separator child, starts a new friends list and redraws.
    /// </summary>
    IEnumerator Configure()
    {
        foreach (Transform t in contentFriends)
        {
            GameObject go = t.gameObject;
            if (!go.name.Contains("Separator"))
            {
                Destroy(go);
            }
        }
        friends = new List<SnippetFriend>();

        List<Buddy> onlineFriends = new List<Buddy>();
        List<Buddy> offlineFriends = new List<Buddy>();


        // textNone depends only on the raw buddy count, before any filtering.
        if (SERVER.BuddyList.Count <= 0)
        {
            textNone.gameObject.SetActive(true);
        }
        else
        {
            textNone.gameObject.SetActive(false);
            for (int i = 0; i < SERVER.BuddyList.Count; i++)
            {
                bool inRoom = false;

                // Room membership is checked by comparing buddy names with the user names of
                // SERVER.sfs.LastJoinedRoom.
                for (int j = 0; j < SERVER.sfs.LastJoinedRoom.UserList.Count; j++)
                {
                    if (SERVER.BuddyList[i].Name == SERVER.sfs.LastJoinedRoom.UserList[j].Name)
                    {
                        inRoom = true;
                    }
                }
                object varInGameObject = Evrivo.EvrivoSFS.GetVar(SERVER.BuddyList[i], "inGame");
                if (SERVER.BuddyList[i].IsOnline)
                {
                    // Example: an online buddy with inGame false and not in the room is listed;
                    // one with inGame true, no inGame variable, or already in the room is left
                    // out.
                    if (!inRoom && (varInGameObject != null && (bool)varInGameObject == false))
                    {
                        onlineFriends.Add(SERVER.BuddyList[i]);
                    }
                }
                else
                {
                    offlineFriends.Add(SERVER.BuddyList[i]);
                }
            }
        }

        // The scroll view is hidden when filtering leaves no buddy to show.
        if (onlineFriends.Count + offlineFriends.Count > 0)
        {
            scrollView.SetActive(true);
            for (int i = 0; i < onlineFriends.Count; i++)
            {
                GameObject userSnippet = Instantiate(prefabFriendSnippet, contentFriends);
                SnippetFriend snippetFriend = userSnippet.GetComponent<SnippetFriend>();
                snippetFriend.Configure(onlineFriends[i], FriendStatusType.Online);
                friends.Add(snippetFriend);
            }

            for (int i = 0; i < offlineFriends.Count; i++)
            {
                GameObject userSnippet = Instantiate(prefabFriendSnippet, contentFriends);
                SnippetFriend snippetFriend = userSnippet.GetComponent<SnippetFriend>();
                snippetFriend.Configure(offlineFriends[i], FriendStatusType.Offline);
                friends.Add(snippetFriend);
            }
        }
        else
        {
            scrollView.SetActive(false);
        }

        // The first yield lets the Destroy calls above finish; changing spacing and resetting it a
        // frame later makes the layout group rebuild.
        yield return null;
        contentFriends.GetComponent<VerticalLayoutGroup>().spacing = 2.1f;
        yield return null;
        contentFriends.GetComponent<VerticalLayoutGroup>().spacing = 2f;
    }

    public void UpdateFriendList()
    {
        StartCoroutine(Configure());
    }

    /// <summary>
    /// The passed user list is ignored; Configure reads the room's current list itself.
    /// </summary>
    public void UpdateRoomPlayersList(List<User> users)
    {
        StartCoroutine(Configure());
    }

    /// <summary>
    /// Forwards to every snippet whose buddyIdGlobal equals id; nothing matches before the first
    /// Configure has drawn snippets.
    /// </summary>
    public void UpdatePlayerRequest(int id)
    {
        for (int i = 0; i < friends.Count; i++)
        {
            if (friends[i].buddyIdGlobal == id)
            {
                friends[i].UpdatePlayerRequest();
            }
        }
    }

    public void OnClickBack()
    {
        AudioManager.PlayClick();
        FindObjectOfType<ScreenController>().DestroyCurrentScreen();
    }

    public void OnClickSettings()
    {
        AudioManager.PlayClick();
        FindObjectOfType<ScreenController>().ChangeScreen("ScreenSettings", true);
    }

    public void OnClickByMessage()
    {
        AudioManager.PlayClick();
        NativeShare.ShareText("http://www.invite.example", string.Empty);
        PopupManager.instance.ClosePopup(false);
    }

    public void OnClickByName()
    {
        AudioManager.PlayClick();
        FindObjectOfType<ScreenController>().ChangeScreen("ScreenSearchUser", false);
        PopupManager.instance.ClosePopup(false);
    }
}
