/*
 * Provides a persistent component and a static coroutine that reads a JSON file from
 * StreamingAssets and parses it with JsonUtility into T. A MonoBehaviour has to start the
 * coroutine, which waits for the file to load and then always invokes the callback, with
 * default(T) when parsing throws.
 */
using System.Collections;
using UnityEngine;

public class LocalStorageManager : MonoBehaviour
{
    private static LocalStorageManager _Instance;
    private GameObject waitingAnimation;

    public static LocalStorageManager Instance
    {
        get
        {
            if (_Instance == null)
                _Instance = new GameObject("LocalStorageManager").AddComponent<LocalStorageManager>();

            return _Instance;
        }
    }

    private void Awake()
    {
        if (_Instance == null) _Instance = this;

        DontDestroyOnLoad(this);
    }

    public static IEnumerator LoadJsonFromStreamingAssets<T>(string fileName, System.Action<T> callback)
    {
        string fullFilePath = System.IO.Path.Combine(Application.streamingAssetsPath, fileName);

        T result = default(T);

        WWW www = new WWW(fullFilePath);

        yield return www;

        try
        {
            result = JsonUtility.FromJson<T>(www.text);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("[SFSManager.LoadFromStreamingAssets] Não foi possível carregar do Streaming Assets o arquivo " + fullFilePath);
            Debug.LogError(ex);
        }
        // Disposal comes before the callback, which receives only the parsed object.
        www.Dispose();

        callback(result);
        yield return null;
    }
}
