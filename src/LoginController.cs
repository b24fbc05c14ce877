/*
 * Controls the login scene. On start it shows the login-mode screen and, when PlayerPrefs holds a
 * saved token, tries an automatic login. A good reply fills Globals and loads the Menu scene; any
 * other reply deletes the token. It also gives the email and password checks used by its screens,
 * such as ScreenForgetPassword, through the static Instance.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;

public class LoginController : ScreenController
{
    public static LoginController Instance;

    void Awake()
    {
        Instance = this;
    }

    // Abre a primeira tela e tenta o login automático com o token guardado
    void Start()
    {
        ChangeScreen("ScreenLoginMode");

        string token = PlayerPrefs.GetString("playertokenglobalgames", string.Empty);
        if (!string.IsNullOrEmpty(token))
        {
            ServerManager.Instance.DoAutoLogin(token, OnAutoLogin);
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    void OnAutoLogin(string response)
    {
        // An empty reply returns without touching the saved token, so the next Start tries that
        // token again.
        if (string.IsNullOrEmpty(response))
            return;

        Usuario.UsuarioGlobalLogin t_usuarioLogin = JsonConvert.DeserializeObject<Usuario.UsuarioGlobalLogin>(response);
        if (t_usuarioLogin.Sucesso && !t_usuarioLogin.AtivacaoPendente)
        {
            // The Facebook token is read back from storage first, because SetConfigData is called
            // here without isEmailLogin and leaves it untouched.
            Globals.playerTokenFacebook = StorageManager.instance.GetPlayerTokenFacebook();
            Globals.SetConfigData(t_usuarioLogin);
            Globals.hasDoneAutoLogin = true;
            SceneManager.LoadScene("Menu");
        }
        else
        {
            // Token vencido ou inválido: esquece para não tentar de novo
            PlayerPrefs.DeleteKey("playertokenglobalgames");
        }
    }

    public bool IsEmailValid(string email)
    {
        return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }

    public bool IsPasswordValid(string password)
    {
        // Only the length counts: "abcdef" passes and "abc12" fails.
        return password.Length >= 6;
    }
}
