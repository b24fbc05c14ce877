/*
 * Drives the nickname-and-password login screen. Update adds keyboard shortcuts: Tab switches
 * focus between the two fields and Enter or Return submits. OnClickLogin validates both fields,
 * calls ServerManager.DoLogin and branches on the reply: a Facebook-linked account or a pending
 * activation opens a popup showing the player's e-mail, any other success stores the data in
 * Globals and loads Menu, and a failed or empty reply opens an error popup. OnClickTEST fills the
 * fields from a rotating set of preset pairs.
 */
using UnityEngine;
using UnityEngine.UI;
using Velvenia;
using static Usuario;
using Facebook.Unity;
using DG.Tweening;
using Newtonsoft.Json;
using Sfs2X.Util;

public class ScreenLogin : MonoBehaviour
{
    public InputField inputLoginNickname;
    public InputField inputLoginPassword;
    public Toggle toggleRegulation;

    /// <summary>
    /// Index of the next preset used by OnClickTEST, kept in 0..9.
    /// </summary>
    int counter = 0;

    void Update()
    {
        // Tab moves focus to the other field whether or not Shift is held; nothing happens when
        // neither field has focus.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (inputLoginNickname.isFocused)
                {
                    inputLoginPassword.ActivateInputField();
                }
                else if (inputLoginPassword.isFocused)
                {
                    inputLoginNickname.ActivateInputField();
                }
            }
            else
            {
                if (inputLoginNickname.isFocused)
                {
                    inputLoginPassword.ActivateInputField();
                }
                else if (inputLoginPassword.isFocused)
                {
                    inputLoginNickname.ActivateInputField();
                }
            }
        }

        // Enter submits from anywhere on this screen, even with neither field focused.
        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            OnClickLogin();
        }
    }

    public void OnClickBack()
    {
        AudioManager.PlayClick();
        LoginController.Instance.ChangeScreen("ScreenLoginMode", true);
    }

    public void OnClickForgetPassword()
    {
        AudioManager.PlayClick();
        LoginController.Instance.ChangeScreen("ScreenForgetPassword", true);

    }

    public void OnClickLogin()
    {
        string errors = string.Empty;
        AudioManager.PlayClick();

        // Both checks always run so every bad field is highlighted and listed in one popup.
        // Example: an empty nickname with a valid password yields only the nickname line.
        if (string.IsNullOrEmpty(inputLoginNickname.text))
        {
            errors += "- NOME OU E-MAIL INVÁLIDOS\n";
            inputLoginNickname.image.HighlightError();
        }

        // The password is rejected when empty or when LoginController.IsPasswordValid returns
        // false.
        if (string.IsNullOrEmpty(inputLoginPassword.text) || !LoginController.Instance.IsPasswordValid(inputLoginPassword.text))
        {
            errors += "- SENHA DEVE CONTER 6 OU MAIS CARACTERES\n";
            inputLoginPassword.image.HighlightError();
        }

        if (string.IsNullOrEmpty(errors))
        {
            ServerManager.Instance.DoLogin(inputLoginNickname.text, inputLoginPassword.text, (response) =>
            {
                if (!string.IsNullOrEmpty(response))
                {
                    UsuarioGlobalLogin t_usuarioLogin = JsonConvert.DeserializeObject<UsuarioGlobalLogin>(response);
                    if (t_usuarioLogin.Sucesso)
                    {
                        // ContaFacebook is checked before AtivacaoPendente, so an account with
                        // both set gets the Facebook message.
                        if (t_usuarioLogin.ContaFacebook)
                        {
                            // The placeholder in the text is replaced with the account e-mail
                            // before display.
                            GameObject t_popupMessage = PopupManager.instance.OpenPopup("PopupMessage");
                            t_popupMessage.GetComponent<PopupMessage>().Configure("ERRO", "IDENTIFICAMOS QUE VOCÊ JÁ JOGOU COM UMA CONTA FACEBOOK. VOCÊ RECEBERÁ NO E-MAIL \nXXXxxxXXXxxxXXX\nAS INSTRUÇÕES PARA CRIAR SEU CADASTRO E VINCULAR AS CONTAS\n\nSE VOCÊ NÃO RECEBÊ-LO APÓS ALGUNS MINUTOS, VERIFIQUE SUA CAIXA DE SPAM".Replace("XXXxxxXXXxxxXXX", t_usuarioLogin.Jogador.Email), () => { PopupManager.instance.ClosePopup(false); }, "OK");
                        }
                        else if (t_usuarioLogin.AtivacaoPendente)
                        {
                            GameObject t_popupMessage = PopupManager.instance.OpenPopup("PopupMessage");
                            t_popupMessage.GetComponent<PopupMessage>().Configure("ERRO", "VOCÊ AINDA NÃO ATIVOU SEU CADASTRO. PARA ATIVÁ-LO, SIGA AS INSTRUÇÕES QUE ENVIAMOS PARA\nXXXxxxXXXxxxXXX".Replace("XXXxxxXXXxxxXXX", t_usuarioLogin.Jogador.Email), () => { PopupManager.instance.ClosePopup(false); }, "OK");
                        }
                        else
                        {                            
                            // Only this branch stores the login in Globals; the two popups above
                            // leave the user on this screen.
                            Globals.SetConfigData(t_usuarioLogin, true);

                            // The flag is cleared before sending so the id is posted once; Menu
                            // loads in the callback whatever the reply.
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
                    }
                    else
                    {
                        GameObject t_popupMessage = PopupManager.instance.OpenPopup("PopupMessage");
                        t_popupMessage.GetComponent<PopupMessage>().Configure("ERRO", "APELIDO, E-MAIL OU SENHA INVÁLIDOS", () => { PopupManager.instance.ClosePopup(false); }, "OK");
                    }
                }
                else
                {
                    GameObject t_popupMessage = PopupManager.instance.OpenPopup("PopupMessage");
                    t_popupMessage.GetComponent<PopupMessage>().Configure("ERRO", "ESTAMOS COM DIFICULDADE EM CONECTAR SEU JOGO COM O SERVER\n\nPOR FAVOR, TENTE NOVAMENTE MAIS TARDE", () => { PopupManager.instance.ClosePopup(false); }, "OK");
                }
            });
        }
        else
        {
            GameObject t_popupMessage = PopupManager.instance.OpenPopup("PopupMessage");
            t_popupMessage.GetComponent<PopupMessage>().Configure("ERRO", "VERIFIQUE O(S) CAMPO(S):\n\n" + errors, () => { PopupManager.instance.ClosePopup(false); }, "OK");
        }
    }

    /// <summary>
    /// Each call fills both fields from the preset chosen by counter and then increments it; the
    /// reset above wraps 10 back to 0, so the presets repeat every ten calls. Example: the first
    /// call uses case 0, the tenth case 9, the eleventh case 0 again.
    /// </summary>
    public void OnClickTEST()
    {
        if (counter >= 10)
        {
            counter = 0;
        }

        switch (counter)
        {
            case 8:
                inputLoginNickname.text = "TESTER01";
                inputLoginPassword.text = "TEST_PASSWORD_1";
                break;
            case 9:
                inputLoginNickname.text = "TESTER02";
                inputLoginPassword.text = "TEST_PASSWORD_1";
                break;
            case 2:
                inputLoginNickname.text = "TESTER03";
                inputLoginPassword.text = "TEST_PASSWORD_1";
                break;
            case 3:
                inputLoginNickname.text = "TESTER04";
                inputLoginPassword.text = "TEST_PASSWORD_1";
                break;
            case 4:
                inputLoginNickname.text = "tester05";
                inputLoginPassword.text = "TEST_PASSWORD_2";
                break;
            case 5:
                inputLoginNickname.text = "tester06";
                inputLoginPassword.text = "TEST_PASSWORD_2";
                break;
            case 6:
                inputLoginNickname.text = "tester07";
                inputLoginPassword.text = "TEST_PASSWORD_2";
                break;
            case 7:
                inputLoginNickname.text = "tester08";
                inputLoginPassword.text = "TEST_PASSWORD_2";
                break;
            case 0:
                inputLoginNickname.text = "tester09";
                inputLoginPassword.text = "TEST_PASSWORD_3";
                break;
            case 1:
                inputLoginNickname.text = "tester10";
                inputLoginPassword.text = "TEST_PASSWORD_4";
                break;
            default:
                break;
        }

        counter++;
    }
}
