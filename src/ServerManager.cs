/*
 * Sends all game-server requests as JSON POSTs through one coroutine, CallWebAPI, and has a public
 * method per endpoint that builds a request object, serializes it and starts that coroutine. Each
 * call shows a shared waiting overlay and makes sure the server address is loaded from
 * VersionController. It then returns either the unwrapped response text or null through its
 * callback. The component is a persistent singleton that also hosts coroutines for other classes,
 * and it loads PropertiesData in Start, which the login and ranking methods read for the game
 * version.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ServerManager : MonoBehaviour
{
    private static ServerManager _Instance;

    private const string NAME_CANVAS_WAITING = "WaitingCanvas";
    /// <summary>
    /// Only one overlay exists at a time; concurrent requests share it, and the first request to
    /// finish hides it for all of them.
    /// </summary>
    private GameObject waitingAnimation;

    [HideInInspector]
    public PropertiesData properties;

    public static ServerManager Instance
    {
        get
        {
            if (_Instance == null)
                _Instance = new GameObject("ServerManager").AddComponent<ServerManager>();

            return _Instance;
        }
    }

    /// <summary>
    /// Stored in PlayerPrefs as 1 for true and -1 for false. When the key is absent, the getter
    /// writes false through the setter and returns false.
    /// </summary>
    public static bool IS_DEV
    {
        get { return PlayerPrefs.HasKey("IS_DEV") ? PlayerPrefs.GetInt("IS_DEV") == 1 : (IS_DEV = false); }
        set { PlayerPrefs.SetInt("IS_DEV", value ? 1 : -1); }
    }

    /// <summary>
    /// The first instance registers itself and survives scene loads; any later copy destroys its
    /// GameObject, so the live manager is never replaced.
    /// </summary>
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
        // The login and ranking methods read properties.GAME_VERSION, so they must run after Start
        // has loaded this asset.
        properties = Resources.Load<PropertiesData>("PropertiesData");
    }

    /// <summary>
    /// Every exit path invokes callback once and then hides the overlay. The callback gets null
    /// when the connection strings fail to download, on a transport error, or when the body is an
    /// HTML page, and gets the unwrapped text otherwise.
    /// </summary>
    IEnumerator CallWebAPI(string controller, string dataToSend, Action<string> callback)
    {
        ShowWaitingAnim();

        bool hasLoad = true;
        // Connection strings are downloaded on the first request only, and a failed download ends
        // this request with null.
        if (VersionController.versionConfig == null)
            yield return StartCoroutine(VersionController.DownloadConnectionStrings((bool isSuccess) =>
            {
                hasLoad = isSuccess;
            }));

        if (hasLoad)
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(dataToSend);
            // The URL is the configured base plus the controller name and a trailing slash, for
            // example base + "login/".
            UnityWebRequest request = new UnityWebRequest(VersionController.versionConfig.webapiUrl + controller + "/", "POST");
            request.downloadHandler = new DownloadHandlerBuffer();
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.SetRequestHeader("Content-Type", "application/json");
            // The wrtoken header carries Globals.playerToken on every request, whatever the
            // endpoint.
            request.SetRequestHeader("wrtoken", Globals.playerToken);

            // The timeout is in seconds; a request that runs past it reports an error and yields
            // null.
            request.timeout = 15;

            yield return request.Send();

            if (string.IsNullOrEmpty(request.error))
            {
                // An HTML page in place of JSON, such as a server error page, counts as a failure.
                if (request.downloadHandler.text.IndexOf("<!DOCTYPE html>") == -1)
                {
                    string result = request.downloadHandler.text;

                    // The API returns JSON encoded again as a string, so its escapes are undone and
                    // the outer quotes trimmed. For example, "{\"a\":\"b\\\"c\"}" becomes
                    // {"a":"b\"c"}.
                    if (result.IndexOf("\\") > -1)
                    {
                        result = System.Text.RegularExpressions.Regex.Unescape(result);
                    }

                    if (result.IndexOf("\"") > -1)
                    {
                        result = result.Substring(1, result.Length - 1);
                    }

                    if (result.LastIndexOf("\"") > -1)
                    {
                        result = result.Substring(0, result.Length - 1);
                    }

                    callback(result);
                }
                else
                {
                    callback(null);
                }
            }
            else
                callback(null);
            // Disposed only after the callback has read the text.
            request.Dispose();
        }
        else
        {
            callback(null);
        }

        HideWaitingAnim();
    }

    /// <summary>
    /// Reports true when the URL loads without error; the downloaded content is ignored.
    /// </summary>
    public IEnumerator TryCheckInternetConnection(string url, Action<bool> action)
    {
        WWW www = new WWW(url);

        yield return www;

        action(string.IsNullOrEmpty(www.error));

        www.Dispose();
    }

    /// <summary>
    /// msg replaces the label text only when the overlay is newly created; an existing overlay
    /// keeps its current text.
    /// </summary>
    public void ShowWaitingAnim(string msg = "")
    {
        if (waitingAnimation == null)
        {
            waitingAnimation = Instantiate(Resources.Load(NAME_CANVAS_WAITING)) as GameObject;
            if (msg != string.Empty)
                waitingAnimation.GetComponentInChildren<Text>().text = msg;
        }
    }

    public void HideWaitingAnim()
    {
        if (waitingAnimation != null)
            Destroy(waitingAnimation);
    }

    /// <summary>
    /// The download runs on this persistent component, so it keeps going across scene changes.
    /// </summary>
    public void GetPictureFromUrl(string url, Action<Sprite> callback)
    {
        StartCoroutine(_GetPictureFromUrl(url, callback));
    }

    IEnumerator _GetPictureFromUrl(string url, Action<Sprite> callback)
    {
        WWW www = new WWW(url);
        yield return www;

        Sprite sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
        www.Dispose();

        callback(sprite);
    }

    /// <summary>
    /// Login payloads tag the request as the web platform and carry the game version for the
    /// server.
    /// </summary>
    public void DoLogin(string nickname, string password, Action<string> callback)
    {
        Usuario loginClass = new Usuario
        {
            Apelido = nickname,
            Senha = password,
            plataforma = Plataforma.WEB,
            versao = properties.GAME_VERSION
        };

        string dataToSend = JsonConvert.SerializeObject(loginClass);

        StartCoroutine(CallWebAPI("login", dataToSend, callback));
    }

    /// <summary>
    /// Same payload shape as DoLogin, with the Facebook token in place of nickname and password.
    /// </summary>
    public void DoLoginFB(string fbToken, Action<string> callback)
    {
        Usuario loginFBClass = new Usuario
        {
            FBAccessToken = fbToken,
            plataforma = Plataforma.WEB,
            versao = properties.GAME_VERSION
        };

        string dataToSend = JsonConvert.SerializeObject(loginFBClass);

        StartCoroutine(CallWebAPI("loginfb", dataToSend, callback));
    }

    public void DoLoginToken(string sToken, Action<string> callback)
    {
        Usuario loginToken = new Usuario
        {
            Token = sToken,
            plataforma = Plataforma.WEB,
            versao = properties.GAME_VERSION
        };

        string dataToSend = JsonConvert.SerializeObject(loginToken);

        StartCoroutine(CallWebAPI("logintoken", dataToSend, callback));
    }

    /// <summary>
    /// Signup payloads carry no platform or version, unlike the login methods.
    /// </summary>
    public void DoCadastro(string apelido, string email, string senha, Action<string> callback)
    {
        Usuario cadastroClass = new Usuario
        {
            Apelido = apelido,
            Email = email,
            Senha = senha
        };

        string dataToSend = JsonConvert.SerializeObject(cadastroClass);

        StartCoroutine(CallWebAPI("cadastro", dataToSend, callback));
    }

    public void DoCadastroFB(string apelido, string fbToken, Action<string> callback)
    {
        Usuario cadastroClass = new Usuario
        {
            Apelido = apelido,
            FBAccessToken = fbToken
        };

        string dataToSend = JsonConvert.SerializeObject(cadastroClass);

        StartCoroutine(CallWebAPI("cadastrofb", dataToSend, callback));
    }

    /// <summary>
    /// action picks the endpoint, so the same ranking payload can go to endpoints other than
    /// ranking.
    /// </summary>
    public void GetRanking(int playerId, Action<string> callback, string action = "ranking")
    {
        Ranking.RankingNovo rankingClass = new Ranking.RankingNovo
        {
            IdUsuario = playerId,
            Versao = properties.GAME_VERSION
        };

        string dataToSend = JsonConvert.SerializeObject(rankingClass);

        StartCoroutine(CallWebAPI(action, dataToSend, callback));
    }

    public void GetRankingFriends(int playerId, Action<string> callback)
    {
        Ranking.RankingNovo rankingClass = new Ranking.RankingNovo
        {
            IdUsuario = playerId,
            Versao = properties.GAME_VERSION
        };

        string dataToSend = JsonConvert.SerializeObject(rankingClass);

        StartCoroutine(CallWebAPI("rankingfriends", dataToSend, callback));
    }

    public void GetUserData(int idUsuario, Action<string> callback)
    {
        Usuario.UserData userClass = new Usuario.UserData
        {
            Id = idUsuario
        };

        string dataToSend = JsonConvert.SerializeObject(userClass);

        StartCoroutine(CallWebAPI("userdata", dataToSend, callback));
    }

    /// <summary>
    /// Only the email is set; the other Usuario fields serialize with their defaults.
    /// </summary>
    public void DoResetPassword(string email, Action<string> callback)
    {
        Usuario passwordReset = new Usuario
        {
            Email = email
        };

        string dataToSend = JsonConvert.SerializeObject(passwordReset);

        StartCoroutine(CallWebAPI("alterarsenha", dataToSend, callback));
    }

    public void GetFriendDetails(int idLandeLio, Action<string> callback)
    {
        GetFriendDetailsParams param = new GetFriendDetailsParams
        {
            id = idLandeLio
        };

        string dataToSend = JsonConvert.SerializeObject(param);

        StartCoroutine(CallWebAPI("UserDetails", dataToSend, callback));
    }

    public void OpenNewProfilePopup(int idGlobal)
    {
        GetFriendDetails(idGlobal, (response) =>
        {
        });
    }

    public void RegisterCodes(Code code, Action<string> callback)
    {
        string dataToSend = JsonConvert.SerializeObject(code);
        StartCoroutine(CallWebAPI("RegisterCode", dataToSend, callback));
    }

    public void RedeemCode(string code, Action<string> callback)
    {
        CodeMessage msg = new CodeMessage();
        msg.code = code;
        msg.idUser = Globals.playerId;
        string dataToSend = JsonConvert.SerializeObject(msg);
        StartCoroutine(CallWebAPI("RedeemCode", dataToSend, callback));
    }

    public void GetCode(string code, Action<string> callback)
    {
        // Serializing a bare string gives a JSON string literal; for example, abc becomes "abc"
        // with the quotes included.
        string dataToSend = JsonConvert.SerializeObject(code);
        StartCoroutine(CallWebAPI("GetCode", dataToSend, callback));
    }

    /// <summary>
    /// The sender's identity comes from Globals, using playerIdLandeLio rather than playerId.
    /// </summary>
    public void SendOfflineInvite(int buddyIdGlobal, string buddyName, string roomName, Action<string> callback)
    {
        OfflineInvite msg = new OfflineInvite();
        msg.idUser = Globals.playerIdLandeLio;
        msg.nameUser = Globals.playerNickname;
        msg.idUserInvited = buddyIdGlobal;
        msg.nameUserInvited = buddyName;
        msg.roomName = roomName;

        string dataToSend = JsonConvert.SerializeObject(msg);
        StartCoroutine(CallWebAPI("SetOfflineInvite", dataToSend, callback));
    }

    public void DeactivateOfflineInvite(OfflineInvite invite, Action<string> callback)
    {
        string dataToSend = JsonConvert.SerializeObject(invite);
        StartCoroutine(CallWebAPI("DeactivateOfflineInvite", dataToSend, callback));
    }

    /// <summary>
    /// idUsuario is read from Globals.playerId at call time.
    /// </summary>
    public void SendOneSignalPlayerId(string oneSignalPlayerId, Action<string> callback)
    {
        OneSignalMessageModel msg = new OneSignalMessageModel
        {
            idOneSignal = oneSignalPlayerId,
            idUsuario = Globals.playerId,
        };

        string dataToSend = JsonConvert.SerializeObject(msg);
        StartCoroutine(CallWebAPI("SaveOneSignalId", dataToSend, callback));
    }

    public void SearchUser(string nickname, Action<string> callback)
    {
        // Uses the same bare-string encoding as GetCode.
        string dataToSend = JsonConvert.SerializeObject(nickname);
        StartCoroutine(CallWebAPI("BuscaUsuario", dataToSend, callback));
    }

    public void ResendSignupEmail(Action<string> callback)
    {
        string dataToSend = JsonConvert.SerializeObject(Globals.playerEmail);

        StartCoroutine(CallWebAPI("ResendSignupEmail", dataToSend, callback));
    }

    /// <summary>
    /// The token is wrapped in an object under AccessToken and sent to Token, unlike DoLoginToken,
    /// which uses the Token field and the logintoken endpoint.
    /// </summary>
    public void DoAutoLogin(string token, Action<string> callback)
    {
        Usuario.UsuarioToken msg = new Usuario.UsuarioToken();
        msg.AccessToken = token;

        string dataToSend = JsonConvert.SerializeObject(msg);
        StartCoroutine(CallWebAPI("Token", dataToSend, callback));
    }

    /// <summary>
    /// The ids are sent as a JSON array, in the order given.
    /// </summary>
    public void GetFacebookFriends(System.Collections.Generic.List<string> friends, Action<string> callback)
    {
        string dataToSend = JsonConvert.SerializeObject(friends);
        StartCoroutine(CallWebAPI("GetFacebookFriends", dataToSend, callback));
    }
}
