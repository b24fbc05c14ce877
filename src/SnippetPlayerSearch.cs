/*
 * Shows one player from a search result with an add button. Clicking it sends a friend request by
 * name through the EvrivoSFS instance found at Start, then destroys the current screen through
 * ScreenController.
 */
using UnityEngine;
using UnityEngine.UI;

public class SnippetPlayerSearch : MonoBehaviour
{
    public Image background;
    public Image imageAvatar;
    public Text textName;
    public Button buttonAdd;
    public GameObject miniWaiting;
    
    [HideInInspector]
    public int buddyIdGlobal;
    public Sprite spriteDefaultAvatar;

    [HideInInspector]
    public Evrivo.EvrivoSFS SERVER;

    private string buddyName = string.Empty;
    private string buddyAvatar = string.Empty;

    private void Start()
    {
        SERVER = FindObjectOfType<Evrivo.EvrivoSFS>();
    }

    public void Configure(int buddyIdGlobal, string buddyName, string buddyAvatar)
    {
        this.buddyIdGlobal = buddyIdGlobal;
        this.buddyName = buddyName;
        this.buddyAvatar = buddyAvatar;

        // Configure puts the row back in its idle state, with the spinner hidden and the add
        // button visible, so a reused row does not keep the state of an earlier click.
        miniWaiting.SetActive(false);

        if (string.IsNullOrEmpty(buddyAvatar))
        {
            imageAvatar.sprite = spriteDefaultAvatar;
        }
        else
        {
            ServerManager.Instance.GetPictureFromUrl(buddyAvatar, (pic) =>
            {
                if (imageAvatar != null)
                {
                    imageAvatar.sprite = pic;
                }
            });
        }

        textName.text = buddyName;
        buttonAdd.gameObject.SetActive(true);
    }

    public void OnClickAdd()
    {
        AudioManager.PlayClick();

        buttonAdd.gameObject.SetActive(false);
        
        // SERVER is set in Start, so this handler assumes Start has already run.
        SERVER.AddRequest(buddyName);
        FindObjectOfType<ScreenController>().DestroyCurrentScreen();
    }
}
