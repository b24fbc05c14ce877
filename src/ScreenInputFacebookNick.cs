/*
 * Handles sign-up with a nickname on top of a Facebook token. OnClickFacebook requires the
 * regulation toggle to be on and the nickname to be non-empty, highlighting the control that
 * fails, then posts the nickname and Globals.playerTokenFacebook through
 * ServerManager.DoCadastroFB. A successful reply stores the login data in Globals and loads the
 * Menu scene, first sending the pending OneSignal player id when a flag asks for it; any other
 * reply opens an error popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Velvenia;
using Newtonsoft.Json;
using static Usuario;

public class ScreenInputFacebookNick : MonoBehaviour
{
    public InputField inputInsertNickname;
    public Toggle toggleRegulation;

    public void OnClickBack()
    {
        AudioManager.PlayClick();
        LoginController.Instance.ChangeScreen("ScreenLoginMode", true);
    }

    public void OnClickRegulation()
    {
        AudioManager.PlayClick();
        LoginController.Instance.ChangeScreen("ScreenRegulation", false);
    }

    public void OnClickFacebook()
    {
        AudioManager.PlayClick();

        // The toggle is checked first; with it off, the nickname is not validated at all.
        if (toggleRegulation.isOn)
        {
            bool nicknameError = false;
            if (string.IsNullOrEmpty(inputInsertNickname.text))
            {
                nicknameError = true;
                inputInsertNickname.image.HighlightError();
            }

            if (!nicknameError)
            {
                ServerManager.Instance.DoCadastroFB(inputInsertNickname.text, Globals.playerTokenFacebook, (response) =>
                {
                    // A null or empty response is treated as a connection failure.
                    if (!string.IsNullOrEmpty(response))
                    {
                        UsuarioGlobalLogin t_usuarioLogin = JsonConvert.DeserializeObject<UsuarioGlobalLogin>(response);
                        if (t_usuarioLogin.Sucesso)
                        {
                            Globals.SetConfigData(t_usuarioLogin, false);

                            // The flag is cleared before the request, so the id is sent once here;
                            // the scene loads in the callback whatever the reply.
                            if (Globals.tryLaterToSetOneSignalId)
                            {
                                Globals.tryLaterToSetOneSignalId = false;
                                ServerManager.Instance.SendOneSignalPlayerId(Globals.playerOneSignalId, (response2) =>
                                {
                                    OneSignalMessageModel messageModel = string.IsNullOrEmpty(response2) ? null : JsonConvert.DeserializeObject<OneSignalMessageModel>(response2);
                                    UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
                                });
                            }
                            else
                            {
                                UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
                            }
                        }
                        else
                        {
                            // A case-sensitive match of apelido in the server message selects the
                            // fixed nickname-taken text; any other message is shown upper-cased.
                            if (t_usuarioLogin.Mensagem.IndexOf("apelido") != -1)
                            {
                                GameObject t_popupMessage = PopupManager.instance.OpenPopup("PopupMessage");
                                t_popupMessage.GetComponent<PopupMessage>().Configure("ERRO", "APELIDO JÁ CADASTRADO\n\nFAVOR TENTAR NOVAMENTE", () => { PopupManager.instance.ClosePopup(false); }, "OK");
                            }
                            else
                            {
                                GameObject t_popupMessage = PopupManager.instance.OpenPopup("PopupMessage");
                                t_popupMessage.GetComponent<PopupMessage>().Configure("ERRO", t_usuarioLogin.Mensagem.ToUpper(), () => { PopupManager.instance.ClosePopup(false); }, "OK");
                            }
                        }
                    }
                    else
                    {
                        GameObject t_popupMessage = PopupManager.instance.OpenPopup("PopupMessage");
                        t_popupMessage.GetComponent<PopupMessage>().Configure("ERRO", "ESTAMOS COM DIFICULDADE EM CONECTAR SEU JOGO COM O SERVER\n\nPOR FAVOR, TENTE NOVAMENTE MAIS TARDE", () => { PopupManager.instance.ClosePopup(false); }, "OK");
                    }
                });
            }
        }
        else
        {
            toggleRegulation.image.HighlightError();
        }
    }
}
