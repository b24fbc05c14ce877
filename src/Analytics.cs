/*
 * Logs each enum value to Firebase Analytics by its name, with one optional string under the key
 * param.
 */
using Firebase.Analytics;
public static class Analytics
{
    public enum Events
    {
        Login,
        MatchStarted,
        MatchFinished,
        CodeUsed,
        PhotoShared
    }

    public static void Event(Events name, string param="")
    {
        FirebaseAnalytics.LogEvent(name.ToString(), "param", param);
    }
}
