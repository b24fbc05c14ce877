/*
 * Runs the main-menu settings screen: it shows the logged-in nickname and offers navigation,
 * account switching and resending the signup email. The email button appears only for guests.
 * Switching accounts clears the stored player identity, tears down the server connection, audio
 * manager and Facebook session, and then loads the Login scene.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ScreenSettings : MonoBehaviour
{
    public Text nickText;
    public Button emailButton;

    public void Start() {
        // Only guests see the resend-email button.
        emailButton.gameObject.SetActive(Globals.playerIsGuest);
        nickText.text = "VOCÊ ESTÁ CONECTADO COMO <color=orange>" + Globals.playerNickname + "</color>";
    }

    public void OnClickBack() {
        AudioManager.PlayClick();
        MenuController.Instance.BackToLastScreen();
    }

    public void OnClickRegulation() {
        AudioManager.PlayClick();
        MenuController.Instance.ChangeScreen("ScreenRegulation", false);
    }

    public void OnClickChangeAccount() {
        AudioManager.PlayClick();
        // Every identity field in Globals is reset before the connection object is destroyed.
        Globals.playerId = 0;
        Globals.playerIdGlobalGames = 0;
        Globals.playerToken = string.Empty;
        Globals.playerTokenGlobalGames = string.Empty;
        Globals.playerTokenFacebook = string.Empty;
        Globals.playerNickname = string.Empty;
        Globals.playerOneSignalId = string.Empty;
        FindObjectOfType<Evrivo.EvrivoSFS>().Destroy();
        // The saved global-games token and the Facebook token are cleared, so the next start
        // begins without them.
        PlayerPrefs.DeleteKey("playertokenglobalgames");
        StorageManager.instance.SetPlayerTokenFacebook(string.Empty);
        FacebookManager.Instance.Logout();
        // The AudioManager object is destroyed just before the Login scene loads, after this
        // handler's click sound has already been requested.
        Destroy(FindObjectOfType<AudioManager>().gameObject);
        SceneManager.LoadScene("Login");
    }

    public void OnClickHowToPlay() {
        AudioManager.PlayClick();
        MenuController.Instance.ChangeScreen("ScreenTutorial", false);
    }

    public void OnClickResendEmail() {
        AudioManager.PlayClick();
        ServerManager.Instance.ResendSignupEmail((response) => {
            // The response is read as a JSON boolean; anything else, or no answer, is an error.
            if(bool.TryParse(response, out bool resent) && resent) {
                GameObject popup = PopupManager.instance.OpenPopup("PopupMessage");
                popup.GetComponent<PopupMessage>().Configure("EMAIL", "O e-mail foi reenviado.", () => {
                    PopupManager.instance.ClosePopup();
                }, "OK");
            }
            else {
                GameObject popup = PopupManager.instance.OpenPopup("PopupMessage");
                popup.GetComponent<PopupMessage>().Configure("ERRO", "Houve um erro na hora de reenviar seu cadastro. Por favor, tente novamente mais tarde", () => {
                    PopupManager.instance.ClosePopup();
                }, "OK");
            }
        });
    }
}
