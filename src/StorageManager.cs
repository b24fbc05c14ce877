/*
 * A single shared instance wraps PlayerPrefs for the stored Facebook token and a rate counter. The
 * getters return an empty string or 0 when nothing has been saved.
 */
using UnityEngine;

public class StorageManager
{
    public static readonly StorageManager instance = new StorageManager();

    const string KEY_TOKEN_FACEBOOK = "playertokenfacebook";
    const string KEY_RATE_COUNTER = "ratecounter";

    public string GetPlayerTokenFacebook()
    {
        return PlayerPrefs.GetString(KEY_TOKEN_FACEBOOK, string.Empty);
    }

    public void SetPlayerTokenFacebook(string token)
    {
        PlayerPrefs.SetString(KEY_TOKEN_FACEBOOK, token);
    }

    public int GetRateCounter()
    {
        return PlayerPrefs.GetInt(KEY_RATE_COUNTER, 0);
    }

    public void SetRateCounter(int counter)
    {
        PlayerPrefs.SetInt(KEY_RATE_COUNTER, counter);
    }
}
