// Stand-in for the game's web API: HTTP/1.1 on 127.0.0.1, answering POST <any host>/api/<controller>/ from the store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class WebApi
{
    static TcpListener listener;
    static readonly List<TcpClient> clients = new List<TcpClient>();

    public static void Start(int port)
    {
        var l = listener = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var c = l.AcceptTcpClient();
                    lock (clients) clients.Add(c);
                    new Thread(() => Serve(c)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    public static void Stop()
    {
        listener?.Stop();
        listener = null;
        lock (clients) { foreach (var c in clients) c.Close(); clients.Clear(); }
    }

    static void Serve(TcpClient c)
    {
        try
        {
            using (c)
            {
                var s = c.GetStream();
                while (true)
                {
                    string line = ReadLine(s);
                    if (string.IsNullOrEmpty(line)) return;
                    string[] req = line.Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string h; !string.IsNullOrEmpty(h = ReadLine(s));)
                    {
                        int i = h.IndexOf(':');
                        if (i > 0) headers[h.Substring(0, i).Trim()] = h.Substring(i + 1).Trim();
                    }
                    if (headers.TryGetValue("Expect", out string expect) && expect.StartsWith("100"))
                        s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    var body = new MemoryStream();
                    if (headers.TryGetValue("Transfer-Encoding", out string te) && te.Contains("chunked"))
                    {
                        for (int n; (n = Convert.ToInt32(ReadLine(s).Split(';')[0].Trim(), 16)) > 0; ReadLine(s)) Copy(s, body, n);
                        while (!string.IsNullOrEmpty(ReadLine(s))) { }
                    }
                    else Copy(s, body, headers.TryGetValue("Content-Length", out string len) ? int.Parse(len) : 0);

                    int status = 200;
                    string answer;
                    try { answer = Route(req[0], req[1], headers, Encoding.UTF8.GetString(body.ToArray())); }
                    catch (Exception e) { status = 400; answer = JsonConvert.SerializeObject(e.Message); }
                    if (answer == null) { status = 404; answer = "Not found"; }
                    byte[] data = Encoding.UTF8.GetBytes(answer);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : status == 404 ? " Not Found" : " Bad Request")
                        + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + data.Length + "\r\n\r\n");
                    s.Write(head, 0, head.Length);
                    s.Write(data, 0, data.Length);
                    if (headers.TryGetValue("Connection", out string conn) && conn.Equals("close", StringComparison.OrdinalIgnoreCase)) return;
                }
            }
        }
        catch (Exception) { }
        finally { lock (clients) clients.Remove(c); }
    }

    static void Copy(Stream s, Stream to, int n)
    {
        var buf = new byte[n];
        for (int got = 0, r; got < n; got += r)
            if ((r = s.Read(buf, got, n - got)) == 0) throw new EndOfStreamException();
        to.Write(buf, 0, n);
    }

    static string ReadLine(Stream s)
    {
        var sb = new StringBuilder();
        for (int b; (b = s.ReadByte()) != '\n';)
        {
            if (b < 0) return sb.Length == 0 ? null : sb.ToString();
            if (b != '\r') sb.Append((char)b);
        }
        return sb.ToString();
    }

    // Requests come through the proxy setting in absolute form (http://host/api/x/), or straight (/api/x/ with a Host header).
    static string Route(string method, string target, Dictionary<string, string> headers, string body)
    {
        var uri = target.StartsWith("/") ? new Uri("http://" + (headers.TryGetValue("Host", out string h) ? h : "localhost") + target) : new Uri(target);
        string path = uri.AbsolutePath;
        if (method != "POST" || !path.StartsWith("/api/")) return null;
        string controller = path.Substring(5).Trim('/').ToLowerInvariant();
        JToken b = body.Trim().Length > 0 ? JToken.Parse(body) : JValue.CreateNull();
        if (controller == "version")
            return JsonConvert.SerializeObject(new
            {
                isDev = false, platform = (int?)b["platform"] ?? 3, versionNumber = (string)b["versionNumber"], storeUrl = "", isBlocked = false,
                updateMessage = "", webapiUrl = "http://" + uri.Authority + "/api/", serverIp = "127.0.0.1", serverPort = 9933,
                serverPortWebGl = 9933, zoneName = "Evrivo"
            });
        headers.TryGetValue("wrtoken", out string token);
        object payload;
        lock (Store.Sync) payload = Controllers.Answer(controller, b, Store.ByToken(token));
        // CallWebAPI strips this second layer (and every backslash) again.
        return payload is NotFound ? null : JsonConvert.SerializeObject(JsonConvert.SerializeObject(payload));
    }

    public class NotFound { }
}
