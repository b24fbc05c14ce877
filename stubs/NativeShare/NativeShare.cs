// Stand-in for NativeShare: the share sheet is printed to stdout as `[share] text`.
public static class NativeShare
{
    public static void ShareText(string text, string subject) =>
        System.Console.WriteLine("[share] " + (string.IsNullOrEmpty(subject) ? "" : subject + ": ") + text);
}
