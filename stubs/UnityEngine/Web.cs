// Stand-in for the Unity engine: WWW and UnityWebRequest doing real HTTP (one HttpClient, honouring http_proxy) and file reads, finished on a background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    static class Http
    {
        internal static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        internal static bool IsHttp(string url) => url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

        // Sends the request and gives (status code, body); a file:// URL or a plain path is read from disk.
        internal static async Task<(long, byte[])> Fetch(string url, string method, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            if (!IsHttp(url))
            {
                string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
                return (200, await File.ReadAllBytesAsync(path));
            }
            HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(method), url);
            if (body != null) req.Content = new ByteArrayContent(body);
            foreach (KeyValuePair<string, string> h in headers)
                if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                {
                    req.Content.Headers.Remove(h.Key);
                    req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            using CancellationTokenSource cts = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource();
            using HttpResponseMessage res = await Client.SendAsync(req, cts.Token);
            return ((long)res.StatusCode, await res.Content.ReadAsByteArrayAsync(cts.Token));
        }

        internal static string Describe(Exception e) =>
            e is OperationCanceledException ? "Request timeout" : e is HttpRequestException ? "Cannot connect to destination host" : e is IOException ? "Couldn't open file: " + e.Message : e.Message;
    }

    public class WWW : AsyncOperation, IDisposable
    {
        Texture2D tex;
        public byte[] bytes { get; private set; } = new byte[0];
        public string error { get; private set; }
        public string text => Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');

        // The downloaded picture; what is not a picture gives a blank 8x8 texture, the missing-art placeholder.
        public Texture2D texture
        {
            get
            {
                if (tex == null) { tex = new Texture2D(8, 8); tex.LoadImage(bytes); }
                return tex;
            }
        }

        public WWW(string url)
        {
            // Completes on a thread-pool thread, so bytes, error and Finish change off the main
            // thread, where Unity finishes requests on its main loop.
            Task.Run(async () =>
            {
                try
                {
                    (long code, byte[] data) = await Http.Fetch(url, "GET", null, new Dictionary<string, string>(), 0);
                    bytes = data;
                    if (code >= 400) error = code + " " + (System.Net.HttpStatusCode)code;
                }
                catch (Exception e) { error = Http.Describe(e); }
                Finish();
            });
        }

        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        // As in the engine of this game's time, error is set only when no answer came (HTTP error codes come back as answers).
        public string error { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        public AsyncOperation Send()
        {
            AsyncOperation op = new AsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    (_, byte[] data) = await Http.Fetch(url, method, uploadHandler?.data, headers, timeout);
                    if (downloadHandler != null) downloadHandler.data = data;
                }
                catch (Exception e) { error = Http.Describe(e); }
                op.Finish();
            });
            return op;
        }

        /// <summary>
        /// Nothing is freed here, where Unity's Dispose releases the native request.
        /// </summary>
        public void Dispose() { }
    }
}
