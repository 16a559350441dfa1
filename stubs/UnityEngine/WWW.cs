// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm over real HTTP (.NET's HttpClient).
// The setting GAME_SERVER=http://127.0.0.1:PORT sends every request to that origin with the same
// path and query, so the game's fixed server names reach the stand-in server on this machine.
// A request is sent at once; its answer is ready by the next frame.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value ?? "")); }
        public void AddField(string name, int value) { AddField(name, value.ToString()); }
        internal List<KeyValuePair<string, string>> Fields { get { return fields; } }
        public byte[] data { get { return new FormUrlEncodedContent(fields).ReadAsByteArrayAsync().Result; } }
        public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task task;
        string err;
        byte[] body = new byte[0];
        Texture2D tex;
        public string url { get; private set; }

        public WWW(string url) : this(url, (HttpContent)null) { }
        public WWW(string url, WWWForm form) : this(url, new FormUrlEncodedContent(form.Fields)) { }
        public WWW(string url, byte[] postData) : this(url, new ByteArrayContent(postData)) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, Content(postData, headers)) { }

        WWW(string url, HttpContent content)
        {
            this.url = url;
            string target = Redirect(url);
            task = Send(target, content);
        }

        static HttpContent Content(byte[] data, Dictionary<string, string> headers)
        {
            ByteArrayContent c = new ByteArrayContent(data ?? new byte[0]);
            if (headers != null)
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) c.Headers.TryAddWithoutValidation("Content-Type", h.Value);
                    else c.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            return c;
        }

        /// <summary>The same path and query on the GAME_SERVER origin, when that setting is given.</summary>
        internal static string Redirect(string url)
        {
            string server = Environment.GetEnvironmentVariable("GAME_SERVER");
            Uri u;
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate(url, UriKind.Absolute, out u)) return url;
            return server.TrimEnd('/') + u.PathAndQuery;
        }

        async Task Send(string target, HttpContent content)
        {
            try
            {
                HttpResponseMessage r = content == null ? await client.GetAsync(target).ConfigureAwait(false) : await client.PostAsync(target, content).ConfigureAwait(false);
                body = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!r.IsSuccessStatusCode) err = (int)r.StatusCode + " " + r.ReasonPhrase;
            }
            catch (Exception e)
            {
                err = e is TaskCanceledException ? "Request timeout" : (e.InnerException ?? e).Message;
            }
        }

        public bool isDone { get { try { task.Wait(TimeSpan.FromSeconds(12)); } catch (AggregateException) { } return task.IsCompleted; } }
        public string error { get { return isDone ? err : null; } }
        public byte[] bytes { get { return isDone ? body : new byte[0]; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(body) : ""; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public Texture2D texture
        {
            get
            {
                if (tex == null)
                {
                    tex = new Texture2D(8, 8);
                    tex.LoadImage(bytes);
                    tex.name = url;
                }
                return tex;
            }
        }
        public void Dispose() { }
    }
}
