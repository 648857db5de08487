// Stand-in for the Unity engine (UnityEngine), written from the scripts' calls: WWW requests over HTTP and WWWForm.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        volatile float received;
        string err;
        byte[] body = new byte[0];

        static WWW()
        {
            ServicePointManager.DefaultConnectionLimit = 32;
            ServicePointManager.Expect100Continue = false;
            client = new HttpClient(new HttpClientHandler { UseProxy = false });
        }

        public WWW(string url) { Task.Run(() => Fetch(url, null, null)); }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) { Task.Run(() => Fetch(url, postData, headers)); }

        public bool isDone { get { return done; } }
        public string error { get { return done ? err : null; } }
        public byte[] bytes { get { return done ? body : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public string data { get { return text; } }
        public float progress { get { return done ? 1f : received; } }
        // Aborts a request still running and lets go of its body.
        public void Dispose() { cancel.Cancel(); body = new byte[0]; }
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        // WWW_REDIRECT (e.g. http://127.0.0.1:PORT), read at each request, swaps the scheme, host and port of the URL.
        static string Redirect(string url)
        {
            var to = Environment.GetEnvironmentVariable("WWW_REDIRECT");
            if (string.IsNullOrEmpty(to)) return url;
            var u = new Uri(url);
            var r = new Uri(to);
            return r.Scheme + "://" + r.Authority + u.PathAndQuery + u.Fragment;
        }

        async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Redirect(url));
                if (postData != null) req.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (var h in headers)
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    long length = resp.Content.Headers.ContentLength ?? 0;
                    var ms = new MemoryStream();
                    var stream = await resp.Content.ReadAsStreamAsync();
                    var buf = new byte[16384];
                    int n;
                    while ((n = await stream.ReadAsync(buf, 0, buf.Length, cancel.Token)) > 0)
                    {
                        ms.Write(buf, 0, n);
                        if (length > 0) received = (float)ms.Length / length;
                    }
                    body = ms.ToArray();
                    if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception ex) { err = ex.GetBaseException().Message; }
            done = true;
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(CultureInfo.InvariantCulture)); }
        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)))); }
        }
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }
}
