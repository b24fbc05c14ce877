// Stand-in for the game's servers: the web API (HTTP) and the game server (TCP), sharing one in-memory store.
using System;
using System.IO;
using System.Threading;

public static class ServerHost
{
    public static void Start(int webPort = 8080, int gamePort = 9933)
    {
        Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
        WebApi.Start(webPort);
        GameServer.Start(gamePort);
    }

    public static void Main(string[] args)
    {
        int webPort = args.Length > 0 ? int.Parse(args[0]) : 8080;
        int gamePort = args.Length > 1 ? int.Parse(args[1]) : 9933;
        Start(webPort, gamePort);
        Console.WriteLine("Stand-in servers ready: web API on 127.0.0.1:" + webPort + ", game server on 127.0.0.1:" + gamePort);
        Thread.Sleep(Timeout.Infinite);
    }
}
