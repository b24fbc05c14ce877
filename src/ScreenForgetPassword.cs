/*
 * Runs the forgot-password screen of the login scene. It checks the typed email, sends the reset
 * request through ServerManager, and shows the result in a message popup. After a success,
 * pressing OK returns to the login screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Velvenia;
using Newtonsoft.Json;

public class ScreenForgetPassword : MonoBehaviour
{
    public InputField inputEmail;

    public void OnClickBack()
    {
        AudioManager.PlayClick();
        LoginController.Instance.ChangeScreen("ScreenLogin", true);
    }

    public void DoResetPassword()
    {
        AudioManager.PlayClick();

        // An empty or malformed address flashes the field red and sends nothing.
        if (string.IsNullOrEmpty(inputEmail.text) || !LoginController.Instance.IsEmailValid(inputEmail.text))
        {
            inputEmail.image.HighlightError();
            return;
        }

        ServerManager.Instance.DoResetPassword(inputEmail.text, (response) =>
        {
            GameObject t_popupMessage = PopupManager.instance.OpenPopup("PopupMessage");
            // An empty reply is not parsed; it is shown as a connection error.
            if (!string.IsNullOrEmpty(response))
            {
                // A resposta traz Sucesso e a Mensagem do servidor
                Usuario.UsuarioGlobalLogin t_resposta = JsonConvert.DeserializeObject<Usuario.UsuarioGlobalLogin>(response);
                // The title follows Sucesso, and the server's Mensagem is shown in upper case.
                t_popupMessage.GetComponent<PopupMessage>().Configure(t_resposta.Sucesso ? "E-MAIL ENVIADO" : "ERRO", t_resposta.Mensagem.ToUpper(), () =>
                {
                    PopupManager.instance.ClosePopup(false);
                    // Only a success leaves the screen, so after an error the typed email stays
                    // for another try.
                    if (t_resposta.Sucesso)
                    {
                        LoginController.Instance.ChangeScreen("ScreenLogin", true);
                    }
                }, "OK");
            }
            else
            {
                t_popupMessage.GetComponent<PopupMessage>().Configure("ERRO", "ESTAMOS COM DIFICULDADE EM CONECTAR SEU JOGO COM O SERVER\n\nPOR FAVOR, TENTE NOVAMENTE MAIS TARDE", () => { PopupManager.instance.ClosePopup(false); }, "OK");
            }
        });
    }
}
