// Stand-in for the Facebook SDK (Facebook.Unity) and its Graph server: an in-memory graph that the host seeds, written from the scripts' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }
    public enum OGActionType { SEND, ASKFOR, TURN }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }
    public interface IGraphResult : IResult { Texture2D Texture { get; } }
    public interface IAppRequestResult : IResult { string RequestID { get; } IEnumerable<string> To { get; } }
    public interface IShareResult : IResult { string PostId { get; } }
    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }

    class Result : IGraphResult, IAppRequestResult, IShareResult, ILoginResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public string RawResult => Error == null ? JsonConvert.SerializeObject(ResultDictionary) : null;
        public bool Cancelled => ResultDictionary.ContainsKey("cancelled");
        public Texture2D Texture { get; set; }
        public string RequestID => ResultDictionary.TryGetValue("request", out object id) ? (string)id : null;
        public IEnumerable<string> To => ResultDictionary.TryGetValue("to", out object to) ? (List<string>)to : null;
        public string PostId => ResultDictionary.TryGetValue("postId", out object id) ? (string)id : null;
        public AccessToken AccessToken => AccessToken.CurrentAccessToken;
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; internal set; }
        public string UserId { get; internal set; }
    }

    /// <summary>The host's part: the person's account, friends and requests, and what the SDK was asked to show.</summary>
    public static class FBHost
    {
        public static string UserId = "1000";
        public static bool LoginAccepted;
        public static bool CancelRequests;
        public static int LoginPrompts, Activations;
        public static readonly List<string[]> Friends = new List<string[]>();   // id, first name, "app" or "invitable"
        public static readonly List<string[]> Requests = new List<string[]>();  // id, message, from id, from name, to id, to name
        public static readonly List<string> SentRequests = new List<string>(); // "ACTION|message|id,id"
        public static readonly List<Uri> SharedLinks = new List<Uri>();

        public static void AddFriend(string id, string firstName, bool usesApp) => Friends.Add(new[] { id, firstName, usesApp ? "app" : "invitable" });
        public static void AddRequest(string id, string message, string fromId, string fromName) => Requests.Add(new[] { id, message, fromId, fromName, UserId, "Me" });

        public static void Reset()
        {
            FB.IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
            LoginAccepted = CancelRequests = false;
            LoginPrompts = Activations = 0;
            Friends.Clear(); Requests.Clear(); SentRequests.Clear(); SharedLinks.Clear();
        }
    }

    public static class FB
    {
        static int nextId = 1;

        public static bool IsInitialized { get; internal set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// Calls onInitComplete before returning and never calls onHideUnity. The SDK calls
        /// onHideUnity when its own screens cover the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { FBHost.Activations++; }

        /// <summary>
        /// No dialog opens and the permissions are ignored: FBHost.LoginAccepted alone decides, and
        /// a refusal comes back as cancelled. The SDK shows a login dialog asking for the listed
        /// permissions.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            FBHost.LoginPrompts++;
            var result = new Result();
            if (FBHost.LoginAccepted)
                AccessToken.CurrentAccessToken = new AccessToken { TokenString = "token" + nextId++, UserId = FBHost.UserId };
            else
                result.ResultDictionary["cancelled"] = true;
            callback?.Invoke(result);
        }

        /// <summary>
        /// Answers only a few paths from FBHost's lists and ignores formData. The SDK sends every
        /// query to the Graph API over HTTP.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            var result = new Result();
            string path = query.Replace("https://graph.facebook.com/", "").TrimStart('/');
            string fields = path.Contains("?") ? path.Substring(path.IndexOf('?') + 1) : "";
            path = path.Split('?')[0];
            if (!IsInitialized || !IsLoggedIn)
                result.Error = "An active access token must be used to query information about the current user.";
            else if (method == HttpMethod.GET && (path == "me/friends" || path == "me/invitable_friends"))
            {
                string kind = path == "me/friends" ? "app" : "invitable";
                string size = fields.Contains("picture.width(") ? fields.Split(new[] { "picture.width(" }, StringSplitOptions.None)[1].Split(')')[0] : "50";
                result.ResultDictionary["data"] = FBHost.Friends.Where(f => f[2] == kind).Select(f => (object)new Dictionary<string, object> {
                    { "id", f[0] }, { "first_name", f[1] },
                    { "picture", new Dictionary<string, object> { { "data", new Dictionary<string, object> {
                        { "url", "https://graph.facebook.com/" + f[0] + "/picture?width=" + size } } } } } }).ToList();
            }
            else if (method == HttpMethod.GET && path == "me/apprequests")
                result.ResultDictionary["data"] = FBHost.Requests.Select(r => (object)new Dictionary<string, object> {
                    { "id", r[0] }, { "message", r[1] },
                    { "from", new Dictionary<string, object> { { "id", r[2] }, { "name", r[3] } } },
                    { "to", new Dictionary<string, object> { { "id", r[4] }, { "name", r[5] } } } }).ToList();
            else if (method == HttpMethod.GET && path.EndsWith("/picture"))
                result.Texture = new Texture2D(50, 50);
            else if (method == HttpMethod.DELETE && FBHost.Requests.Any(r => r[0] == path))
            {
                FBHost.Requests.RemoveAll(r => r[0] == path);
                result.ResultDictionary["success"] = true;
            }
            else
                result.Error = "Unsupported " + method + " request: " + path;
            callback?.Invoke(result);
        }

        /// <summary>
        /// filters, excludeIds, maxRecipients, data and title are ignored, and no dialog opens; in
        /// the SDK they shape the request dialog.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Request("INVITE", message, to, callback);
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Request(actionType.ToString(), message, to, callback);
        }

        static void Request(string action, string message, IEnumerable<string> to, FacebookDelegate<IAppRequestResult> callback)
        {
            var result = new Result();
            if (!IsInitialized)
                result.Error = "Facebook SDK is not initialized";
            else if (FBHost.CancelRequests)
                result.ResultDictionary["cancelled"] = true;
            else
            {
                List<string> ids = to == null ? new List<string>() : to.ToList();
                FBHost.SentRequests.Add(action + "|" + message + "|" + string.Join(",", ids));
                result.ResultDictionary["request"] = "req" + nextId++;
                result.ResultDictionary["to"] = ids;
            }
            callback?.Invoke(result);
        }

        /// <summary>
        /// Only records the link; title, description and photo are ignored, and no share dialog
        /// opens as it does in the SDK.
        /// </summary>
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            var result = new Result();
            if (!IsLoggedIn)
                result.Error = "Not logged in";
            else
            {
                FBHost.SharedLinks.Add(contentURL);
                result.ResultDictionary["postId"] = AccessToken.CurrentAccessToken.UserId + "_" + nextId++;
            }
            callback?.Invoke(result);
        }
    }
}
