// Stands in for the Unity engine: WWW and WWWForm. Requests run in the background: http(s) with System.Net.Http,
// file:// as a file read. The stand-in has no network but this machine: a host other than 127.0.0.1/localhost
// fails as an unreachable one would. A coroutine that yields a WWW waits until it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        // application/x-www-form-urlencoded
        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in fields)
                {
                    if (sb.Length > 0)
                        sb.Append('&');
                    sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });

        readonly object gate = new object();
        readonly string requestUrl;
        byte[] result = new byte[0];
        string errorText;
        Dictionary<string, string> headers = new Dictionary<string, string>();
        bool done;
        AssetBundle bundle;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            requestUrl = url;
            System.Threading.Interlocked.Increment(ref EngineLoop.loadsInFlight);
            Task.Run(() => Fetch(url, postData, headers));
        }

        // There is no cache: the file is fetched each time.
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        public string url
        {
            get { return requestUrl; }
        }

        public bool isDone
        {
            get { lock (gate) return done; }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public float progress
        {
            // Jumps from 0 to 1 on completion here, and bytes stays empty until then; Unity
            // reports partial progress while the download runs.
            get { return isDone ? 1f : 0f; }
        }

        public string error
        {
            get { lock (gate) return errorText; }
        }

        public byte[] bytes
        {
            get { lock (gate) return result; }
        }

        public int bytesDownloaded
        {
            get { return bytes.Length; }
        }

        public int size
        {
            get { return bytes.Length; }
        }

        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { lock (gate) return new Dictionary<string, string>(headers); }
        }

        // Images are not decoded: a blank placeholder, as for missing art.
        public Texture2D texture
        {
            get { return Texture2D.Placeholder(requestUrl); }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone || error != null)
                    return null;
                if ((object)bundle == null)
                    bundle = AssetBundle.FromBytes(bytes);
                return bundle;
            }
        }

        public void Dispose()
        {
        }

        void Finish(byte[] data, string err, Dictionary<string, string> responseHeaders)
        {
            lock (gate)
            {
                result = data ?? new byte[0];
                errorText = err;
                headers = responseHeaders ?? new Dictionary<string, string>();
                done = true;
            }
            System.Threading.Interlocked.Decrement(ref EngineLoop.loadsInFlight);
        }

        async Task Fetch(string url, byte[] postData, Dictionary<string, string> requestHeaders)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                Finish(null, "<url> malformed", null);
                return;
            }
            if (uri.IsFile)
            {
                try
                {
                    Finish(File.ReadAllBytes(uri.LocalPath), null, null);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Finish(null, "Couldn't open file " + uri.LocalPath, null);
                }
                return;
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                Finish(null, "Unsupported URL", null);
                return;
            }
            if (!uri.IsLoopback)
            {
                Finish(null, "Cannot resolve destination host", null);
                return;
            }
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
                // Request headers are sent only with post data here; Unity also sends them on a
                // request made with null postData.
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    if (requestHeaders != null)
                    {
                        foreach (KeyValuePair<string, string> h in requestHeaders)
                        {
                            if (!request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value))
                                request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    Dictionary<string, string> h = new Dictionary<string, string>();
                    h["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> p in response.Headers)
                        h[p.Key.ToUpperInvariant()] = string.Join(", ", p.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> p in response.Content.Headers)
                        h[p.Key.ToUpperInvariant()] = string.Join(", ", p.Value);
                    string err = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
                    Finish(body, err, h);
                }
            }
            catch (HttpRequestException e)
            {
                Finish(null, e.Message, null);
            }
            catch (TaskCanceledException)
            {
                Finish(null, "Request timed out", null);
            }
        }
    }
}
