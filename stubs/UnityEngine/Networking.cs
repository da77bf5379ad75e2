// Stand-in for Unity's engine (UnityEngine, UnityEngine.Networking): WWW, WWWForm and UnityWebRequest over .NET's HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    // One request on a background thread; done turns true by itself.
    internal sealed class Fetch
    {
        /// <summary>
        /// Any request that runs longer than 60 seconds ends here as a network error, whereas
        /// UnityWebRequest's default timeout of 0 means no limit.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(60) };
        internal volatile bool done;
        internal long code;
        internal string reason, netError;
        internal byte[] data = new byte[0];
        internal Dictionary<string, string> headers = new Dictionary<string, string>();

        // APP_HOSTS=host=http://base,... sends a listed host's requests to the base address, keeping path and query.
        internal static string MapUrl(string url)
        {
            var env = Environment.GetEnvironmentVariable("APP_HOSTS");
            if (string.IsNullOrEmpty(env) || !Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https")) return url;
            foreach (var entry in env.Split(',', ';'))
            {
                var kv = entry.Split(new[] { '=' }, 2);
                if (kv.Length == 2 && (kv[0].Trim().Equals(uri.Host, StringComparison.OrdinalIgnoreCase) || kv[0].Trim().Equals(uri.Authority, StringComparison.OrdinalIgnoreCase)))
                    return kv[1].Trim().TrimEnd('/') + uri.PathAndQuery;
            }
            return url;
        }

        internal static Fetch Start(string url, WWWForm form)
        {
            var f = new Fetch();
            Interlocked.Increment(ref Engine.inFlight);
            Task.Run(async () =>
            {
                try
                {
                    var u = MapUrl(url ?? "");
                    if (u.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || !u.Contains("://"))
                    {
                        string path = u;
                        if (u.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                            path = Uri.TryCreate(u, UriKind.Absolute, out var fu) ? Uri.UnescapeDataString(fu.AbsolutePath) : u.Substring(7);
                        if (!File.Exists(path)) throw new FileNotFoundException("Cannot open file " + path);
                        f.data = File.ReadAllBytes(path);
                        f.code = 200;
                    }
                    else
                    {
                        var req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, u);
                        if (form != null) req.Content = form.Content();
                        using (var resp = await client.SendAsync(req).ConfigureAwait(false))
                        {
                            f.code = (long)resp.StatusCode;
                            f.reason = resp.ReasonPhrase;
                            foreach (var h in resp.Headers.Concat(resp.Content.Headers)) f.headers[h.Key] = string.Join(", ", h.Value);
                            f.data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        }
                    }
                }
                catch (FileNotFoundException e) { f.netError = e.Message; }
                catch (Exception e) { f.netError = "Cannot connect to destination host (" + (e.InnerException ?? e).Message + ")"; }
                finally
                {
                    f.done = true;
                    Interlocked.Decrement(ref Engine.inFlight);
                    Engine.netSignal.Set();
                }
            });
            return f;
        }

        internal string Text()
        {
            using (var r = new StreamReader(new MemoryStream(data ?? new byte[0]), Encoding.UTF8, true)) return r.ReadToEnd();
        }
    }

    public class WWWForm
    {
        internal readonly List<(string name, string text, byte[] data, string file, string mime)> fields = new List<(string, string, byte[], string, string)>();
        public void AddField(string fieldName, string value) => fields.Add((fieldName, value ?? "", null, null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) =>
            fields.Add((fieldName, null, contents ?? new byte[0], fileName ?? "file.dat", "application/octet-stream"));

        internal HttpContent Content()
        {
            if (fields.Any(f => f.data != null))
            {
                var mp = new MultipartFormDataContent();
                foreach (var f in fields)
                {
                    HttpContent c = f.data != null ? new ByteArrayContent(f.data) : (HttpContent)new StringContent(f.text, Encoding.UTF8);
                    if (f.data != null) c.Headers.ContentType = new MediaTypeHeaderValue(f.mime);
                    c.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + f.name + "\"", FileName = f.data != null ? "\"" + f.file + "\"" : null };
                    mp.Add(c);
                }
                return mp;
            }
            var body = string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(f.text)));
            var content = new ByteArrayContent(Encoding.UTF8.GetBytes(body));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            return content;
        }
    }

    public class WWW
    {
        readonly Fetch f;
        public WWW(string url) { f = Fetch.Start(url, null); }
        public bool isDone => f.done;
        public string error => !f.done ? null : f.netError ?? (f.code >= 400 ? f.code + " " + f.reason : null);
        public byte[] bytes => f.done ? f.data : new byte[0];
        public string text => f.done ? f.Text() : "";
        public Texture2D texture
        {
            get
            {
                if (!f.done) return null;
                var t = new Texture2D(8, 8);
                t.LoadImage(f.data);
                return t;
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        internal string url;
        internal WWWForm form;
        internal Fetch fetch;
        internal DownloadHandler handler;

        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest { url = uri, form = formData ?? new WWWForm(), handler = new DownloadHandler() };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call only returns a new operation on the same download. Unity throws when a
            // request is sent twice.
            if (fetch == null) handler.fetch = fetch = Fetch.Start(url, form);
            return new UnityWebRequestAsyncOperation { req = this };
        }

        internal bool isDone => fetch != null && fetch.done;
        public bool isNetworkError => isDone && fetch.netError != null;
        public bool isHttpError => isDone && fetch.netError == null && fetch.code >= 400;
        public long responseCode => isDone && fetch.netError == null ? fetch.code : 0;
        public DownloadHandler downloadHandler => handler;
        public string error => !isDone ? null : fetch.netError ?? (fetch.code >= 400 ? "HTTP/1.1 " + fetch.code + " " + fetch.reason : null);
        public Dictionary<string, string> GetResponseHeaders() => isDone && fetch.netError == null ? new Dictionary<string, string>(fetch.headers) : null;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest req;
        internal override bool isDone => req.isDone;
    }

    public class DownloadHandler
    {
        internal Fetch fetch;
        internal byte[] data => fetch != null && fetch.done ? fetch.data : null;
        public string text => fetch != null && fetch.done ? fetch.Text() : null;
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;
        public Texture2D texture
        {
            get
            {
                if (tex == null && data != null && data.Length > 0) { var t = new Texture2D(2, 2); if (t.LoadImage(data)) tex = t; }
                return tex;
            }
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest { url = uri, handler = new DownloadHandlerTexture() };
    }
}
