/*
 * Manages one player slot in a room lobby. SetPlayer fills it from a nickname, avatar URL and
 * global id, ClearSlot returns it to the empty look, and SetWaiting swaps the empty placeholder
 * for a spinner. The room variables "master" and "owner", read through the EvrivoSFS found at
 * Start, decide the master icon and whether the local player sees a kick button. Clicking an empty
 * slot opens the invite screen for the owner and shows a notice to everyone else.
 */
using UnityEngine;
using UnityEngine.UI;

public class SnippetRoomPlayer : MonoBehaviour
{
    public GameObject background;
    public GameObject backgroundEmpty;
    public Image bonecoEmpty;
    public Image spinner;
    public Image avatarImage;
    public Image bonecoImage;
    public Image avatarBorder;
    public Text nameText;

    public Image masterIcon;
    public Image readyIcon;
    public Button btKick;

    /// <summary>
    /// isEmpty gates OnClickSlot; SetPlayer clears it, and ClearSlot restores both flags to these
    /// initial values.
    /// </summary>
    [HideInInspector]
    public bool isEmpty = true;
    [HideInInspector]
    public bool isWaiting = false;

    private int playerGlobalId = -1;

    [HideInInspector]
    public Evrivo.EvrivoSFS SERVER;

    private void Start()
    {
        SERVER = FindObjectOfType<Evrivo.EvrivoSFS>();
    }

    public void SetPlayer(string nickname, string avatar, int idGlobal)
    {
        isEmpty = false;
        backgroundEmpty.SetActive(false);
        playerGlobalId = idGlobal;

        nameText.text = nickname;

        // Without an avatar URL, the avatar container and its border are hidden and the generic
        // figure is shown. With a URL, the container appears at once and the sprite fills in when
        // the download finishes.
        if (string.IsNullOrEmpty(avatar))
        {
            avatarImage.transform.parent.gameObject.SetActive(false);
            bonecoImage.gameObject.SetActive(true);
            avatarBorder.gameObject.SetActive(false);
        }
        else
        {
            ServerManager.Instance.GetPictureFromUrl(avatar, (pic) =>
            {
                if (avatarImage)
                {
                    avatarImage.sprite = pic;
                }
            });

            avatarImage.transform.parent.gameObject.SetActive(true);
            avatarBorder.gameObject.SetActive(true);
            bonecoImage.gameObject.SetActive(false);
        }

        masterIcon.gameObject.SetActive(false);
        
        // An empty "master" leaves the icon hidden, as does any name other than this slot's.
        if (SERVER.GetStringRV("master") == string.Empty)
        {

        }
        else if (SERVER.GetStringRV("master") == nickname)
        {
            masterIcon.gameObject.SetActive(true);
        }
        
        // The kick button is shown only to the room owner, and never on the owner's own slot.
        // Example: owner A sees kick on B's slot but not on A's own; B sees no kick button on any
        // slot.
        if (SERVER.GetStringRV("owner") == Globals.playerNickname)
        {
            if (SERVER.GetStringRV("owner") == nickname)
            {
                btKick.gameObject.SetActive(false);
            }
            else
            {
                btKick.gameObject.SetActive(true);
            }
        }
        else
        {
            btKick.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Resets the name, sprite, kick button and empty look; the master and ready icons are left as
    /// they were.
    /// </summary>
    public void ClearSlot()
    {
        nameText.text = string.Empty;
        avatarImage.sprite = null;
        btKick.gameObject.SetActive(false);

        backgroundEmpty.SetActive(true);
        bonecoEmpty.gameObject.SetActive(true);
        spinner.gameObject.SetActive(false);
        
        isEmpty = true;
        isWaiting = false;
    }

    public void SetReady(bool isReady)
    {
        if (isReady)
        {
            readyIcon.gameObject.SetActive(true);
        }
        else
        {
            readyIcon.gameObject.SetActive(false);
        }
    }

    public void SetMaster(string masterName)
    {
        // Compares against the displayed name, so a cleared slot with empty text matches only an
        // empty masterName.
        if (masterName == nameText.text)
        {
            masterIcon.gameObject.SetActive(true);
        }
        else
        {
            masterIcon.gameObject.SetActive(false);
        }
    }

    public void SetWaiting(bool active)
    {
        isWaiting = active;

        if (isWaiting)
        {
            bonecoEmpty.gameObject.SetActive(false);
            spinner.gameObject.SetActive(true);
        }
        else
        {
            bonecoEmpty.gameObject.SetActive(true);
            spinner.gameObject.SetActive(false);
        }
    }

    public void OnClickSlot()
    {
        // A filled slot ignores the click entirely, without even the click sound.
        if (isEmpty)
        {
            AudioManager.PlayClick();

            if (SERVER.GetStringRV("owner") == Globals.playerNickname)
            {
                FindObjectOfType<ScreenController>().ChangeScreen("ScreenFriendsPlay", false);
            }
            else
            {
                GameObject g = PopupManager.instance.OpenPopup("PopupMessage");
                g.GetComponent<PopupMessage>().Configure("OPS", "Somente " + SERVER.GetStringRV("owner") + " pode convidar amigos nessa partida.", () =>
                {
                    PopupManager.instance.ClosePopup(false);
                });
            }
        }
    }

    public void OnClickKick()
    {
        // The target is the name currently displayed in the slot.
        SERVER.KickPrivateRequest(nameText.text);
    }

    public void OnClickMaster()
    {
        // On a device without a gyroscope, an error popup is shown and no master request is sent.
        if(!SystemInfo.supportsGyroscope)
        {
            GameObject g = PopupManager.instance.OpenPopup("PopupMessage");
            g.GetComponent<PopupMessage>().Configure("ERRO", "Esse aparelho não possui giroscópio", () =>
            {
                PopupManager.instance.ClosePopup(false);
            });

            return;
        }

        SERVER.SetMasterRequest();
    }
}
