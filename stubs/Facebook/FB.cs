// Stand-in for the Facebook SDK: signs in as env FB_ACCOUNT from facebook.json; the Graph API answers that account's friends 2 to a page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public enum HttpMethod { GET }

    /// <summary>
    /// Results carry only these three members, unlike the SDK, whose results also give parsed forms
    /// such as ResultDictionary.
    /// </summary>
    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }
    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; internal set; }
    }

    public static class FB
    {
        class Account { public string id, token; public List<string> friends = new List<string>(); }

        const int PageSize = 2;
        static List<Account> accounts;

        static List<Account> Accounts
        {
            get
            {
                string path = Path.Combine(AppContext.BaseDirectory, "facebook.json");
                return accounts ??= File.Exists(path) ? JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(path)) : new List<Account>();
            }
        }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;
        public static string ClientToken => IsInitialized ? "fbclienttoken" : null;

        /// <summary>
        /// The flag is set and onInitComplete runs at once. onHideUnity is ignored, whereas the SDK
        /// calls it when its own dialogs hide or show the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        /// <summary>
        /// Empty here. The SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp() { }

        // The player "signs in" as FB_ACCOUNT; none or an id not in facebook.json is a cancelled dialog.
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var acc = Accounts.Find(a => a.id == Environment.GetEnvironmentVariable("FB_ACCOUNT"));
            if (acc == null) { callback?.Invoke(new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" }); return; }
            AccessToken.CurrentAccessToken = new AccessToken { TokenString = acc.token };
            // Every permission asked for is reported as granted, while the SDK reports only those
            // the user allowed.
            callback?.Invoke(new Result { RawResult = JsonConvert.SerializeObject(new { access_token = acc.token, user_id = acc.id, granted_permissions = string.Join(",", permissions) }) });
        }

        public static void LogOut() => AccessToken.CurrentAccessToken = null;

        // Answers /me (or /<id>) with fields id, friends{id}, and /<id>/friends?after=n (the paging.next links).
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            // method and formData are ignored, so each call is answered as a GET. The callback
            // runs before API returns, while the SDK answers after a network round trip.
            var uri = new Uri(new Uri("https://graph.facebook.com"), query);
            var args = uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2)).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "");
            var path = uri.AbsolutePath.Trim('/').Split('/').Where(s => !(s.Length > 1 && s[0] == 'v' && char.IsDigit(s[1]))).ToList();
            string token = args.TryGetValue("access_token", out var t) ? t : AccessToken.CurrentAccessToken?.TokenString;
            var me = Accounts.Find(a => a.token == token);
            if (me == null) { callback?.Invoke(Fail("An active access token must be used to query information about the current user.", "OAuthException", 2500)); return; }
            var acc = path.Count == 0 || path[0] == "me" ? me : Accounts.Find(a => a.id == path[0]);
            if (acc == null || path.Count > 2 || (path.Count == 2 && path[1] != "friends"))
            {
                callback?.Invoke(Fail("Unsupported get request. Object with ID '" + string.Join("/", path) + "' does not exist.", "GraphMethodException", 100));
                return;
            }
            JObject body;
            if (path.Count == 2)
                body = Page(acc, token, args.TryGetValue("after", out var a) ? int.Parse(a) : 0);
            else
            {
                string fields = args.TryGetValue("fields", out var f) ? f : "id";
                body = new JObject { ["id"] = acc.id };
                if (fields.Contains("friends")) body["friends"] = Page(acc, token, 0);
            }
            callback?.Invoke(new Result { RawResult = body.ToString(Formatting.None) });
        }

        static JObject Page(Account acc, string token, int after)
        {
            var page = new JObject
            {
                ["data"] = new JArray(acc.friends.Skip(after).Take(PageSize).Select(id => new JObject { ["id"] = id })),
                ["paging"] = new JObject()
            };
            if (after + PageSize < acc.friends.Count)
                page["paging"]["next"] = "https://graph.facebook.com/v3.2/" + acc.id + "/friends?access_token=" + token + "&limit=" + PageSize + "&after=" + (after + PageSize);
            return page;
        }

        static Result Fail(string message, string type, int code) => new Result
        {
            Error = message,
            RawResult = new JObject { ["error"] = new JObject { ["message"] = message, ["type"] = type, ["code"] = code } }.ToString(Formatting.None)
        };
    }
}
