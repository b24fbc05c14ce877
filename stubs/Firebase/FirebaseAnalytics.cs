// Stand-in for Firebase Analytics: events are printed to stdout as `[analytics] name param=value`.
namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name, string parameterName, string parameterValue) =>
            System.Console.WriteLine("[analytics] " + name + " " + parameterName + "=" + parameterValue);
    }
}
