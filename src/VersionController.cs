/*
 * Fetches the game's connection settings. A POST to the version endpoint carries the build
 * version, a platform code and the stored dev flag, and the JSON reply is stored as a Version2 in
 * the static versionConfig. Version2 therefore serves both as the request body, with only three
 * fields filled, and as the response. The caller learns the outcome only through the bool
 * callback; on failure versionConfig keeps its previous value, which is null before any success.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class Version2
{
    public bool isDev { get; set; }

    public int platform { get; set; }
    public string versionNumber { get; set; }
    public string storeUrl { get; set; }
    public bool isBlocked { get; set; }
    public string updateMessage { get; set; }

    public string webapiUrl { get; set; }
    public string serverIp { get; set; }
    public int serverPort { get; set; }
    public int serverPortWebGl { get; set; }
    public string zoneName { get; set; }
}

public static class VersionController
{
    private const int TIMEOUT_SECONDS = 15;

    public const string VERSION = "1.1.3";    
    public const string URL_START_WEB_API = "http://gameapi.example/api/";

    /// <summary>
    /// Stored in PlayerPrefs as 1 for true and -1 for false; reading it while the key is missing
    /// writes false and returns false.
    /// </summary>
    private static bool IS_DEV { get { return (PlayerPrefs.HasKey("IS_DEV")) ? (PlayerPrefs.GetInt("IS_DEV") == 1) : IS_DEV = false; } set { PlayerPrefs.SetInt("IS_DEV", value ? 1 : -1); } }

    public static Version2 versionConfig = null;

    public static void DownloadConnectionStrings(MonoBehaviour monoBehaviour, System.Action<bool> callback)
    {
        // The coroutine runs on the given MonoBehaviour and stops if that object is destroyed or
        // deactivated.
        monoBehaviour.StartCoroutine(DownloadConnectionStrings(callback));
    }
    
    public static IEnumerator DownloadConnectionStrings(System.Action<bool> callback)
    {
        var version = new Version2() { isDev = IS_DEV, platform = 3, versionNumber = VERSION };
        byte[] bodyRaw = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(version));

        UnityWebRequest request = new UnityWebRequest(URL_START_WEB_API + "version/", "POST");
        request.downloadHandler = new DownloadHandlerBuffer();
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.SetRequestHeader("Content-Type", "application/json");
        // The timeout is in seconds; a timed-out request sets request.error and takes the failure
        // branch.
        request.timeout = TIMEOUT_SECONDS;
        yield return request.Send();

        Debug.Log("request.downloadHandler.text: " + request.downloadHandler.text);

        if (string.IsNullOrEmpty(request.error) == true)
        {
            // A body containing an HTML doctype, such as an error page served with a success
            // status, is treated as a failure and is not parsed.
            if (request.downloadHandler.text.IndexOf("<!DOCTYPE html>") == -1)
            {
                versionConfig = JsonConvert.DeserializeObject<Version2>(request.downloadHandler.text);
                
                callback(true);
            }
            else
            {
                Debug.LogWarning("<color=red><b>!!! ERRO !!!</b></color> <b>VersionController</b> - Não foi possível pegar as configurações do jogo");

                callback(false);
            }
        }
        else
        {
            Debug.LogWarning("<color=red><b>!!! ERRO !!!</b></color> <b>VersionController</b> - " + request.error);

            callback(false);
        }
        // The request is disposed only after the callback has run.
        request.Dispose();
    }
}
