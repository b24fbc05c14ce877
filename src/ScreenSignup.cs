/*
 * Drives the email sign-up screen: Update gives the four input fields a Tab and Shift+Tab focus
 * cycle and sends Enter to the same handler as the sign-up button. OnClickSignup first requires
 * the terms toggle, then checks every field at once and gathers all failures into one message.
 * Only when nothing failed does it send the registration through ServerManager. The server reply
 * is parsed as JSON and mapped to one popup per outcome, each closed by its own button callback;
 * only the pending-activation popup also moves to the login screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Velvenia;
using System;
using Newtonsoft.Json;

public class ScreenSignup : MonoBehaviour
{
    public InputField inputSignupNickname;
    public InputField inputSignupEmail;
    public InputField inputSignupPassword;
    public InputField inputSignupPassword2;
    public Toggle toggleRegulation;


    private void Update()
    {
        // Tab moves forward through nickname, email, password, confirmation and back to nickname;
        // with either Shift key held the order runs backwards. When none of the four fields has
        // focus, focus does not move.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (inputSignupNickname.isFocused)
                    inputSignupPassword2.ActivateInputField();
                else if (inputSignupEmail.isFocused)
                    inputSignupNickname.ActivateInputField();
                else if (inputSignupPassword.isFocused)
                    inputSignupEmail.ActivateInputField();
                else if (inputSignupPassword2.isFocused)
                    inputSignupPassword.ActivateInputField();
            }
            else
            {
                if (inputSignupNickname.isFocused)
                    inputSignupEmail.ActivateInputField();
                else if (inputSignupEmail.isFocused)
                    inputSignupPassword.ActivateInputField();
                else if (inputSignupPassword.isFocused)
                    inputSignupPassword2.ActivateInputField();
                else if (inputSignupPassword2.isFocused)
                    inputSignupNickname.ActivateInputField();
            }
        }

        // Enter runs the full sign-up path, click sound and validation included, on every press
        // while this screen is active, whichever control has focus.
        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            OnClickSignup();
        }
    }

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

    public void OnClickSignup()
    {
        AudioManager.PlayClick();

        // Without the accepted terms toggle no field is checked; the else branch only highlights
        // the toggle.
        if (toggleRegulation.isOn)
        {
            // Each failed check appends a "- ..." line and highlights its field, so all problems
            // are reported together in one popup; an empty string afterwards is the only sign that
            // the form passed.
            string errorMessage = string.Empty;

            if (string.IsNullOrEmpty(inputSignupNickname.text))
            {
                errorMessage += "- NOME INVÁLIDO\n";
                inputSignupNickname.image.HighlightError();
            }

            if (string.IsNullOrEmpty(inputSignupEmail.text) || !LoginController.Instance.IsEmailValid(inputSignupEmail.text))
            {
                errorMessage += "- E-MAIL INVÁLIDO\n";
                inputSignupEmail.image.HighlightError();
            }

            if (string.IsNullOrEmpty(inputSignupPassword.text) || !LoginController.Instance.IsPasswordValid(inputSignupPassword.text))
            {
                errorMessage += "- SENHA DEVE CONTER 6 OU MAIS CARACTERES\n";
                inputSignupPassword.image.HighlightError();
            }

            // The confirmation field reuses the password message, and the IndexOf check keeps it
            // from appearing twice. Example: both passwords empty gives one password line but
            // highlights both fields.
            if (string.IsNullOrEmpty(inputSignupPassword2.text) || !LoginController.Instance.IsPasswordValid(inputSignupPassword2.text))
            {
                if (errorMessage.IndexOf("SENHA DEVE CONTER") == -1)
                {
                    errorMessage += "- SENHA DEVE CONTER 6 OU MAIS CARACTERES\n";
                }
                inputSignupPassword2.image.HighlightError();
            }

            // Runs even when the length checks failed and compares the raw texts. Two empty
            // passwords are equal, so they produce the length line but no mismatch line, while any
            // two different texts add the mismatch line and highlight both fields.
            if (inputSignupPassword.text != inputSignupPassword2.text)
            {
                errorMessage += "- SENHAS NÃO CONFEREM\n";
                inputSignupPassword.image.HighlightError();
                inputSignupPassword2.image.HighlightError();
            }

            if (string.IsNullOrEmpty(errorMessage))
            {
                // Only the nickname, email and first password are sent. The callback treats a null
                // or empty response as a connection failure and shows the generic server-error
                // popup.
                ServerManager.Instance.DoCadastro(inputSignupNickname.text, inputSignupEmail.text, inputSignupPassword.text, (response) =>
                {
                    if (!string.IsNullOrEmpty(response))
                    {
                        Usuario.UsuarioGlobalLogin json = JsonConvert.DeserializeObject<Usuario.UsuarioGlobalLogin>(response);

                        // Branches run in order, so a successful response with both ContaFacebook
                        // and AtivacaoPendente set shows the Facebook message and never the
                        // activation one.
                        if (json.Sucesso == false)
                        {
                            // A failure message containing "apelido" in any letter case is
                            // replaced by a fixed nickname-taken text; any other server message is
                            // shown as sent, upper-cased.
                            if (json.Mensagem.IndexOf("apelido", System.StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                GameObject g = PopupManager.instance.OpenPopup("PopupMessage");
                                g.GetComponent<PopupMessage>().Configure("ERRO", "APELIDO JÁ CADASTRADO\n\nFAVOR TENTAR NOVAMENTE", () =>
                                {
                                    PopupManager.instance.ClosePopup(false);
                                });
                            }
                            else
                            {
                                GameObject g = PopupManager.instance.OpenPopup("PopupMessage");
                                g.GetComponent<PopupMessage>().Configure("ERRO", json.Mensagem.ToUpper(), () =>
                                {
                                    PopupManager.instance.ClosePopup(false);
                                });
                            }
                        }
                        else if (json.Sucesso == true && json.ContaFacebook == true)
                        {
                            // The placeholder token in the text is replaced with the email typed
                            // into the form, not with one returned by the server.
                            GameObject g = PopupManager.instance.OpenPopup("PopupMessage");
                            g.GetComponent<PopupMessage>().Configure("ERRO", "IDENTIFICAMOS QUE VOCÊ JÁ JOGOU COM UMA CONTA FACEBOOK. VOCÊ RECEBERÁ NO E-MAIL \nXXXxxxXXXxxxXXX\nAS INSTRUÇÕES PARA CRIAR SEU CADASTRO E VINCULAR AS CONTAS\n\nSE VOCÊ NÃO RECEBÊ-LO APÓS ALGUNS MINUTOS, VERIFIQUE SUA CAIXA DE SPAM".Replace("XXXxxxXXXxxxXXX", inputSignupEmail.text), () =>
                            {
                                PopupManager.instance.ClosePopup(false);
                            });
                        }
                        else if (json.Sucesso == true && json.AtivacaoPendente == true)
                        {
                            GameObject g = PopupManager.instance.OpenPopup("PopupMessage");
                            g.GetComponent<PopupMessage>().Configure("CADASTRO FEITO", "PARA CONCLUIR O SEU CADASTRO, VOCÊ PRECISA ATIVÁ-LO ATRAVÉS DO E-MAIL QUE ENVIAMOS PARA\nXXXxxxXXXxxxXXX\n\nSE VOCÊ NÃO RECEBÊ-LO APÓS ALGUNS MINUTOS, VERIFIQUE SUA CAIXA DE SPAM".Replace("XXXxxxXXXxxxXXX", inputSignupEmail.text), () =>
                            {
                                // Only this outcome leaves the sign-up screen: the button first
                                // switches to the login screen and then closes the popup.
                                LoginController.Instance.ChangeScreen("ScreenLogin", true);
                                PopupManager.instance.ClosePopup(false);
                            });
                        }
                        else if (json.Sucesso == true && json.ContaFacebook == false && json.AtivacaoPendente == false)
                        {
                            GameObject g = PopupManager.instance.OpenPopup("PopupMessage");
                            g.GetComponent<PopupMessage>().Configure("ERRO", "PARA CONCLUIR O SEU CADASTRO, VOCÊ PRECISA ATIVÁ-LO ATRAVÉS DO E-MAIL QUE ENVIAMOS PARA\nXXXxxxXXXxxxXXX\n\nSE VOCÊ NÃO RECEBÊ-LO APÓS ALGUNS MINUTOS, VERIFIQUE SUA CAIXA DE SPAM".Replace("XXXxxxXXXxxxXXX", inputSignupEmail.text), () =>
                            {
                                PopupManager.instance.ClosePopup(false);
                            });
                        }
                        else
                        {
                            // Reached when none of the flag combinations above matches; it shows
                            // the same connection-error text as an empty response.
                            GameObject g = PopupManager.instance.OpenPopup("PopupMessage");
                            g.GetComponent<PopupMessage>().Configure("ERRO", "ESTAMOS COM DIFICULDADE EM CONECTAR SEU JOGO COM O SERVER\n\nPOR FAVOR, TENTE NOVAMENTE MAIS TARDE", () =>
                            {
                                PopupManager.instance.ClosePopup(false);
                            });
                        }
                    }
                    else
                    {
                        GameObject g = PopupManager.instance.OpenPopup("PopupMessage");
                        g.GetComponent<PopupMessage>().Configure("ERRO", "ESTAMOS COM DIFICULDADE EM CONECTAR SEU JOGO COM O SERVER\n\nPOR FAVOR, TENTE NOVAMENTE MAIS TARDE", () =>
                        {
                            PopupManager.instance.ClosePopup(false);
                        });

                    }
                });
            }
            else
            {
                GameObject g = PopupManager.instance.OpenPopup("PopupMessage");
                // The gathered lines are appended under a fixed heading, and "OK" is passed to
                // Configure as an extra argument.
                g.GetComponent<PopupMessage>().Configure("ERRO", "VERIFIQUE O(S) CAMPO(S):\n\n" + errorMessage, () =>
                {
                    PopupManager.instance.ClosePopup(false);
                }, "OK");
            }
        }
        else
        {
            toggleRegulation.image.HighlightError();
        }
    }
}
