/*
 * Searches users by nickname and lists each match as a snippet under content. A touchscreen
 * keyboard is opened in Start and polled in Update, so finishing it with new text runs the same
 * search as the invite button. Each server response replaces the previous results, or shows the
 * "nobody" text.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Velvenia;

public class ScreenSearchUser : MonoBehaviour
{
    public InputField inputNickname;
    public GameObject errorBoxForgetPasswordEmail;
    public Transform content;
    public GameObject prefabPlayerSearchSnippet;
    public Text textNobody;
    TouchScreenKeyboard keyboard;
    /// <summary>
    /// Holds the last keyboard text already searched, so a keyboard that stays done does not
    /// trigger a new search every frame.
    /// </summary>
    string previousText = string.Empty;

    private void Start() {
        textNobody.gameObject.SetActive(false);
        keyboard = TouchScreenKeyboard.Open(inputNickname.text);
    }

    void Update()
    {
        // A search runs only when the keyboard reports done and its text differs from the last one
        // searched; the text is copied into the input field first.
        if(keyboard!=null && (keyboard.done && previousText != keyboard.text)) {
            previousText = inputNickname.text = keyboard.text;
            OnClickInviteFriend();
        }
    }

    public void OnClickBack() {
        AudioManager.PlayClick();
        // RoomController is preferred when present, and MenuController is used otherwise.
        if(RoomController.Instance != null) {
            RoomController.Instance.DestroyCurrentScreen();
        }
        else if(MenuController.Instance != null) {
            MenuController.Instance.DestroyCurrentScreen();
        }
    }

    public void OnClickSettings() {
        AudioManager.PlayClick();
        MenuController.Instance.ChangeScreen("ScreenSettings", true);
    }

    public void OnClickInviteFriend() {
        AudioManager.PlayClick();
        if(string.IsNullOrEmpty(inputNickname.text)) {
            inputNickname.image.HighlightError();
        }
        else {
            ServerManager.Instance.SearchUser(inputNickname.text, (response) => {
                // A non-empty response removes the old result rows before parsing. If it parses to
                // a null list, or the response is empty, "nobody" is shown; an empty list hides
                // "nobody" and adds no rows.
                if(!string.IsNullOrEmpty(response)) {
                    foreach(Transform t in content) {
                        Destroy(t.gameObject);
                    }
                    var desserializedList = JsonConvert.DeserializeObject<System.Collections.Generic.List<Usuario.UserData>>(response);
                    if(desserializedList != null) {
                        for(int i = 0; i < desserializedList.Count; i++) {
                            GameObject clone = Instantiate(prefabPlayerSearchSnippet, content);
                            clone.GetComponent<SnippetPlayerSearch>().Configure(desserializedList[i].IdGlobalGames, desserializedList[i].Apelido, desserializedList[i].Avatar);
                        }
                        textNobody.gameObject.SetActive(false);
                    }
                    else {
                        textNobody.gameObject.SetActive(true);
                    }
                }
                else {
                    textNobody.gameObject.SetActive(true);
                }
            });
        }
    }
}
