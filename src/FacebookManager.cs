/*
 * Drives Facebook sign-in and friend lookup for the game through one persistent component.
 * Initialization and login are chained: calling Login before the SDK is ready sets a flag, and
 * OnInit resumes the login once FB.Init completes. A successful Facebook login hands the access
 * token to LoginFBOnAPI. That method posts the token to the game server through ServerManager and,
 * depending on the reply, loads the Menu scene, asks for a nickname or shows an error popup.
 * Friend retrieval walks the Graph API's paged results, collects them into a shared list and
 * reports once through a stored callback.
 */
using Facebook.Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
    /// <summary>
    /// Set by Awake on the first instance, or by Instance when no component exists yet; later
    /// copies destroy themselves in Awake.
    /// </summary>
    private static FacebookManager _Instance;
    /// <summary>
    /// Shared by GetUserFriends and GetFriendsResponse across paged requests. A new GetUserFriends
    /// call replaces both, so only one friend lookup is collected at a time.
    /// </summary>
    List<FacebookFriend> friends;
    Action<List<FacebookFriend>> callback;
    /// <summary>
    /// Set when Login runs before the SDK is initialized, so OnInit retries the login once
    /// initialization succeeds.
    /// </summary>
    bool isTryingToLogin;

    public static FacebookManager Instance
    {
        get
        {
            // Adding the component runs Awake, which registers it as _Instance and keeps it across
            // scene loads.
            if (_Instance == null)
                _Instance = new GameObject("FacebookManager").AddComponent<FacebookManager>();

            return _Instance;
        }
    }

    private void Awake()
    {
        if (_Instance == null)
        {
            _Instance = this;

            DontDestroyOnLoad(this);
        }
        else
            if (_Instance != this)
            Destroy(gameObject);
    }

    private void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        Debug.Log(" ----- FB - Initialize -----");

        // Init calls OnInit when it finishes; an SDK that is already initialized only logs an app
        // activation.
        if (!FB.IsInitialized)
            FB.Init(OnInit, null);
        else
            FB.ActivateApp();
    }

    private void OnInit()
    {
        Debug.Log(" ----- FB - OnInit -----");

        if (FB.IsInitialized)
        {
            FB.ActivateApp();

            if (isTryingToLogin)
            {
                isTryingToLogin = false;
                Login();
            }
        }
        else
        {
            Debug.LogWarning("<color=red><b>!!! ERRO !!!</b></color> <b>FacebookManager</b> - OnInit: Erro ao inicializar o Facebook");
            // A failed initialization retries at once, with no limit on the number of attempts.
            Initialize();
        }
    }

    public void Login()
    {
        Debug.Log(" ----- FB - Login -----");

        if (FB.IsInitialized)
        {
            if (!FB.IsLoggedIn)
            {
                // The user_friends permission is what the /me friends query in GetUserFriends
                // relies on.
                var permissions = new List<string>() { "public_profile", "email", "user_friends" };
                FB.LogInWithReadPermissions(permissions, HandleLoginResult);
            }
            else
            {
                // With a session already open, that session's Facebook token is sent to the server
                // again instead of asking for permissions.
                Debug.LogWarning(" ----- FB - O jogador tentou logar mas ele já está logado -----");
                Debug.LogWarning(" ----- FB - Token: " + (string.IsNullOrEmpty(FB.ClientToken) ? "-" : "***") + " -----");
                Debug.LogWarning(" ----- FB - Saved Token: " + (string.IsNullOrEmpty(StorageManager.instance.GetPlayerTokenFacebook()) ? "-" : "***") + " -----");
                LoginFBOnAPI(AccessToken.CurrentAccessToken.TokenString);
            }
        }
        else
        {
            Debug.LogWarning("<color=red><b>!!! ERRO !!!</b></color> <b>FacebookManager</b> - Login: FB não está inicializado");
            isTryingToLogin = true;
            Initialize();
        }
    }

    /// <summary>
    /// Maps the SDK result to one outcome. A null result, error text, a cancellation or a missing
    /// session all go to OnFacebookLoginError, and only a logged-in session reaches
    /// OnFacebookLoginSuccess. The checks run in that order, so error text takes precedence over
    /// the cancellation flag.
    /// </summary>
    protected void HandleLoginResult(ILoginResult result)
    {
        if (result == null)
        {
            OnFacebookLoginError(null);
            return;
        }

        if (!string.IsNullOrEmpty(result.Error))
        {
            OnFacebookLoginError(result.Error);
            return;
        }
        else if (result.Cancelled)
        {
            OnFacebookLoginError(result.RawResult);
            return;
        }
        else if (FB.IsLoggedIn)
        {
            OnFacebookLoginSuccess(AccessToken.CurrentAccessToken);

            return;
        }

        OnFacebookLoginError(null);
    }

    void OnFacebookLoginSuccess(AccessToken result)
    {
        Debug.Log(" ----- FB - OnFacebookLoginSuccess -----");

        if (result != null)
        {
            // Stored here before the server replies; LoginFBOnAPI stores it again and persists it
            // only when the server reports success.
            Globals.playerTokenFacebook = result.TokenString;
            Debug.Log(" ----- FB - result.Token: " + (string.IsNullOrEmpty(result.TokenString) ? "-" : "***") + " -----");

            LoginFBOnAPI(result.TokenString);
        }
        else
        {
            // Without a token the player sees an error popup, and its OK button returns them to
            // the login mode screen.
            GameObject popup = PopupManager.instance.OpenPopup("PopupMessage");
            popup.GetComponent<PopupMessage>().Configure("ERRO", "APELIDO, E-MAIL OU SENHA INVÁLIDOS", () =>
            {
                FindObjectOfType<ScreenController>().ChangeScreen("ScreenLoginMode");
                PopupManager.instance.ClosePopup();
            }, "OK");
        }
    }

    /// <summary>
    /// Every SDK-level failure ends on the login mode screen.
    /// </summary>
    void OnFacebookLoginError(string result)
    {
        Debug.Log(" ----- FB - OnFacebookLoginError -----");

        FindObjectOfType<ScreenController>().ChangeScreen("ScreenLoginMode");
    }

    public bool IsLoggedIn()
    {
        return FB.IsLoggedIn;
    }

    /// <summary>
    /// Sends the Facebook token to the game server and routes the player by the reply. A successful
    /// account goes to Menu, an unsuccessful result goes to the nickname screen, and an empty or
    /// OAuthException reply brings up a try-later popup.
    /// </summary>
    private void LoginFBOnAPI(string token)
    {
        // Clears any waiting overlay before the request; CallWebAPI shows its own overlay and
        // hides it when the reply arrives.
        ServerManager.Instance.HideWaitingAnim();
        ServerManager.Instance.DoLoginFB(token, (response) =>
        {
            Debug.Log(" ----- FB - LoginFBOnAPI - " + response + " -----");

            // Upper-casing makes the OAuthException match case-insensitive. A null from
            // CallWebAPI, which comes from a network, HTML or config failure, also lands in the
            // error branch.
            if (!string.IsNullOrEmpty(response) && response.ToUpper().IndexOf("OAUTHEXCEPTION") == -1)
            {
                Usuario.UsuarioGlobalLogin result = JsonConvert.DeserializeObject<Usuario.UsuarioGlobalLogin>(response);
                if (result.Sucesso)
                {
                    Globals.SetConfigData(result);
                    Globals.playerTokenFacebook = token;
                    StorageManager.instance.SetPlayerTokenFacebook(token);

                    if (Globals.tryLaterToSetOneSignalId)
                    {
                        // Cleared before sending, so the pending id is sent once. Menu loads after
                        // the reply whatever that reply contains.
                        Globals.tryLaterToSetOneSignalId = false;

                        ServerManager.Instance.SendOneSignalPlayerId(Globals.playerOneSignalId, (response2) =>
                        {
                            OneSignalMessageModel responseOneSignal = string.IsNullOrEmpty(response2) ? null : JsonConvert.DeserializeObject<OneSignalMessageModel>(response2);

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
                    LoginController.Instance.ChangeScreen("ScreenInputFacebookNick");
                }
            }
            else
            {
                GameObject popup = PopupManager.instance.OpenPopup("PopupMessage");
                popup.GetComponent<PopupMessage>().Configure("ERRO", "ESTAMOS COM DIFICULDADE EM CONECTAR SEU JOGO COM O SERVER\n\nPOR FAVOR, TENTE NOVAMENTE MAIS TARDE", () =>
                {
                    FindObjectOfType<ScreenController>().ChangeScreen("ScreenLoginMode");
                    PopupManager.instance.ClosePopup();
                }, "OK");
            }
        });
    }

    public void Logout()
    {
        FB.LogOut();
    }

    /// <summary>
    /// Collects all friends of the logged-in user and calls callback once. It passes the full list,
    /// an empty list when the first page has no data, or null on any Graph error or parse
    /// exception. Example: three pages of 25 friends make three requests and one callback with 75
    /// entries.
    /// </summary>
    public void GetUserFriends(Action<List<FacebookFriend>> callback)
    {
        this.callback = callback;
        friends = new List<FacebookFriend>();

        Debug.Log(" ----- FacebookManager - GetUserFriends -----");
        FB.API("/me?fields=friends{id}", HttpMethod.GET, (IGraphResult response) =>
        {
            if (string.IsNullOrEmpty(response.Error))
            {
                Debug.Log(" ----- FacebookManager - GetUserFriends: " + JsonConvert.SerializeObject(response));

                try
                {
                    // The first page nests the friend array under friends, while later pages
                    // return data and paging at the top level; that is why two result types are
                    // used.
                    FacebookRawResultData result = JsonConvert.DeserializeObject<FacebookRawResultData>(response.RawResult);

                    if (result != null && result.friends.data.Length > 0)
                    {
                        friends.AddRange(result.friends.data);

                        // paging.next is a full URL that FB.API accepts directly, and its absence
                        // marks the last page.
                        if (!string.IsNullOrEmpty(result.friends.paging.next))
                            FB.API(result.friends.paging.next, HttpMethod.GET, GetFriendsResponse, null);
                        else
                            callback(friends);
                    }
                    else
                        callback(friends);
                }
                catch(Exception e)
                {
                    Debug.Log("!!! ERRO !!! FacebookManager - GetUserFriends: " + e);
                    callback(null);
                }
            }
            else
            {
                Debug.Log("!!! ERRO !!! FacebookManager - GetUserFriends: " + response.Error);
                callback(null);
            }

        }, null);
    }

    /// <summary>
    /// Handles every page after the first and registers itself for the next one. Paging continues
    /// until a page has no next link or no data, and any failure ends it with callback(null).
    /// </summary>
    void GetFriendsResponse(IGraphResult response)
    {
        Debug.Log(" ----- FacebookManager - GetFriendsResponse: " + JsonConvert.SerializeObject(response));

        if (string.IsNullOrEmpty(response.Error))
        {
            try
            {
                FacebookFriendsData result = JsonConvert.DeserializeObject<FacebookFriendsData>(response.RawResult);

                if (result != null && result.data.Length > 0)
                {
                    friends.AddRange(result.data);

                    if (!string.IsNullOrEmpty(result.paging.next))
                        FB.API(result.paging.next, HttpMethod.GET, GetFriendsResponse, null);
                    else
                        callback(friends);
                }
                else
                    callback(friends);
            }
            catch(Exception e)
            {
                Debug.Log("!!! ERRO !!! FacebookManager - GetFriendsResponse: " + e);
                callback(null);
            }
        }
        else
        {
            Debug.Log("!!! ERRO !!! FacebookManager - GetFriendsResponse: " + response.Error);
            callback(null);
        }
    }

    public class FbLoginResult
    {
        public string access_token { get; set; }
        public long user_id { get; set; }
    }
}
