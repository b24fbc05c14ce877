/*
 * Fills one friend-list row from an Sfs2X buddy or from raw values, and its buttons send friend
 * requests, removals and room invitations through the EvrivoSFS instance found at Start. The buddy
 * overload of Configure extracts the id, avatar and in-game flag and passes them to the raw
 * overload. That overload stores the name, id and status that the click handlers read later, so it
 * must run before any button is used. OnClickAdd shows a spinner that stays until
 * UpdatePlayerRequest or another Configure resets it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SnippetFriend : MonoBehaviour
{
    public Image background;
    public Image imageAvatar;
    public Text textName;
    public Text textStatus;
    public Button buttonOk;
    public Button buttonCancel;
    public Button buttonAdd;
    public GameObject miniWaiting;

    [HideInInspector]
    public int buddyIdGlobal;
    public Sprite spriteDefaultAvatar;
    public Sprite bgOnline;
    public Sprite bgOffline;

    /// <summary>
    /// Assigned in Start by a scene search, so any handler that runs before Start would see null.
    /// </summary>
    [HideInInspector]
    public Evrivo.EvrivoSFS SERVER;

    private string buddyName = string.Empty;
    private string buddyAvatar = string.Empty;
    private FriendStatusType statusType = FriendStatusType.Offline;

    private void Start()
    {
        SERVER = FindObjectOfType<Evrivo.EvrivoSFS>();
    }

    public void Configure(Sfs2X.Entities.Buddy buddy, FriendStatusType statusType)
    {
        int idGlobal = 0;
        string avatar = string.Empty;
        bool inGame = false;

        // The buddy's offline variables supply the avatar URL and global id; when "$avatar" or
        // "$idGlobal" is absent, the defaults of an empty string and 0 are passed on.
        var offlineVars = buddy.GetOfflineVariables();
        for (int i = 0; i < offlineVars.Count; i++)
        {
            if (offlineVars[i].Name == "$avatar")
                avatar = offlineVars[i].GetStringValue();
            else if (offlineVars[i].Name == "$idGlobal")
                idGlobal = offlineVars[i].GetIntValue();
        }

        // The in-game flag is read only for online buddies, and a missing "inGame" variable counts
        // as not playing.
        if(statusType == FriendStatusType.Online)
        {
            var inGameObj = Evrivo.EvrivoSFS.GetVar(buddy, "inGame");
            if (inGameObj != null)
                inGame = (bool)inGameObj;
            else
                inGame = false;
        }

        Configure(idGlobal, buddy.Name, avatar, statusType, inGame);
    }

    public void Configure(int buddyIdGlobal, string buddyName, string buddyAvatar, FriendStatusType statusType, bool inGame = false)
    {
        this.buddyIdGlobal = buddyIdGlobal;
        this.buddyName = buddyName;
        this.buddyAvatar = buddyAvatar;
        this.statusType = statusType;

        // Clears any spinner left over from an earlier OnClickAdd, because Configure can be called
        // again on the same row.
        miniWaiting.SetActive(false);

        if (string.IsNullOrEmpty(buddyAvatar))
        {
            imageAvatar.sprite = spriteDefaultAvatar;
        }
        else
        {
            // The picture arrives asynchronously; the null check uses Unity's overloaded
            // comparison to skip the assignment when the row was destroyed in the meantime.
            ServerManager.Instance.GetPictureFromUrl(buddyAvatar, (pic) =>
            {
                if (imageAvatar != null)
                {
                    imageAvatar.sprite = pic;
                }
            });
        }

        textName.text = buddyName;
        

        // Only Online and the default branch set the background sprite, and only WaitingResponse
        // and the default branch set text colors; the other cases keep whatever the prefab or an
        // earlier Configure left. Any status without its own case, Offline included, takes the
        // default branch.
        switch (statusType)
        {
            case FriendStatusType.Pending:
                textStatus.text = string.Empty;

                buttonOk.gameObject.SetActive(true);
                buttonCancel.gameObject.SetActive(true);
                buttonAdd.gameObject.SetActive(false);

                break;
            case FriendStatusType.Online:
                background.sprite = bgOnline;

                if (inGame == true)
                    textStatus.text = "JOGANDO";
                else
                    textStatus.text = "ONLINE";

                buttonOk.gameObject.SetActive(false);
                buttonCancel.gameObject.SetActive(false);

                // The add button appears only while a RoomController exists, and in a room
                // OnClickAdd turns it into an invite; outside a room, online and offline friends
                // get no button.
                if (RoomController.Instance != null)
                    buttonAdd.gameObject.SetActive(true);
                else
                    buttonAdd.gameObject.SetActive(false);

                break;
            case FriendStatusType.WaitingResponse:
                textName.color = new Color32(33, 22, 65, 255);
                textStatus.color = new Color32(174, 31, 35, 255);

                textStatus.text = "ESPERANDO";

                buttonOk.gameObject.SetActive(false);
                buttonCancel.gameObject.SetActive(true);
                buttonAdd.gameObject.SetActive(false);

                break;
            case FriendStatusType.Facebook:
                textStatus.text = string.Empty;

                buttonOk.gameObject.SetActive(false);
                buttonCancel.gameObject.SetActive(false);
                buttonAdd.gameObject.SetActive(true);

                break;
            default:
                background.sprite = bgOffline;
                textName.color = new Color32(33, 22, 65, 255);
                textStatus.color = new Color32(174, 31, 35, 255);
                textStatus.text = "OFFLINE";

                buttonOk.gameObject.SetActive(false);
                buttonCancel.gameObject.SetActive(false);

                if (RoomController.Instance != null)
                    buttonAdd.gameObject.SetActive(true);
                else
                    buttonAdd.gameObject.SetActive(false);

                break;
        }
    }

    /// <summary>
    /// Reverses what OnClickAdd set: the spinner is hidden and the add button shown again.
    /// </summary>
    public void UpdatePlayerRequest()
    {
        miniWaiting.SetActive(false);
        buttonAdd.gameObject.SetActive(true);
    }

    public void OnClickOk()
    {
        AudioManager.PlayClick();
        SERVER.AddRequest(buddyName);
    }

    public void OnClickCancel()
    {
        AudioManager.PlayClick();

        // Pending and WaitingResponse both send RemoveRequest with the stored name; for other
        // statuses the click only plays the sound.
        switch (statusType)
        {
            case FriendStatusType.Pending:
                SERVER.RemoveRequest(buddyName);
                break;
            case FriendStatusType.WaitingResponse:
                SERVER.RemoveRequest(buddyName);
                break;
            default:
                break;
        }
    }

    public void OnClickAdd()
    {
        AudioManager.PlayClick();

        // The spinner replaces the add button before any request is sent.
        miniWaiting.SetActive(true);
        buttonAdd.gameObject.SetActive(false);

        if (statusType == FriendStatusType.Facebook)
        {
            Debug.Log("buddyName: " + buddyName);
            SERVER.AddRequest(buddyName);
        }
        else if (RoomController.Instance != null)
        {
            if (statusType == FriendStatusType.Online)
            {
                SERVER.InviteRequest(buddyName);
            }
            else if (statusType == FriendStatusType.Offline)
            {
                // Offline friends get their invite through ServerManager with the last joined
                // room's name. The global waiting animation covers the call and is hidden whenever
                // the callback fires, whatever the response.
                ServerManager.Instance.ShowWaitingAnim(string.Empty);

                ServerManager.Instance.SendOfflineInvite(buddyIdGlobal, buddyName, SERVER.sfs.LastJoinedRoom.Name, (response) =>
                {
                    ServerManager.Instance.HideWaitingAnim();
                });
            }

            // Runs after every in-room click for any status other than Facebook.
            RoomController.Instance.screenRoom.SetWaitingNextSnippet();
        }
    }
}
