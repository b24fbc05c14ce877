// The start, the engine's part only: registers the scenes and the Resources views with the engine stand-in, loads "Login" and runs the frame loop with the console.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    // Safe to call again: the engine keeps one registration a name.
    public static void Register()
    {
        Scenes.Register();
        Prefabs.Register();
    }

    static void Main()
    {
        Register();
        SceneManager.LoadScene("Login");
        Engine.Run();
    }
}
