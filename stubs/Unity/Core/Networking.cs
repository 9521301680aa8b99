// Stand-in for the engine's web requests (UnityEngine.Networking.UnityWebRequest and UnityEngine.WWW), handing on to HttpClient.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        internal static readonly HttpClient http = new();
        readonly string url, method;
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");
        /// <summary>
        /// The value is stored but never read, so it has no effect on the request, unlike the
        /// engine, where it turns chunked transfer encoding on or off.
        /// </summary>
        public bool chunkedTransfer { get; set; }
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isDone { get; private set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    using var cts = timeout > 0 ? new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new System.Threading.CancellationTokenSource();
                    using var resp = await http.SendAsync(new HttpRequestMessage(new HttpMethod(method), url), cts.Token);
                    responseCode = (long)resp.StatusCode;
                    downloadHandler.data = await resp.Content.ReadAsByteArrayAsync(cts.Token);
                    if (!resp.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                }
                catch (Exception e) { isNetworkError = true; error = e.Message; }
                // isDone here and the operation's isDone are set from a thread-pool thread at any
                // moment, while the engine updates them on the main thread between frames.
                isDone = true; op.isDone = true;
            });
            return op;
        }
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    // Starts the download when made; a coroutine may yield it until isDone, which, as in the engine, turns true no
    // sooner than the next frame.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task task;
        readonly int frame = Time.frameCount;
        volatile bool done;
        long length, got;
        byte[] _bytes;
        public WWW(string url)
        {
            this.url = url;
            task = Task.Run(async () =>
            {
                try
                {
                    var uri = new Uri(url);
                    if (uri.IsFile) _bytes = await File.ReadAllBytesAsync(uri.LocalPath);
                    else
                    {
                        using var resp = await Networking.UnityWebRequest.http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
                        length = resp.Content.Headers.ContentLength ?? 0;
                        using var s = await resp.Content.ReadAsStreamAsync();
                        var ms = new MemoryStream(); var buf = new byte[81920]; int n;
                        while ((n = await s.ReadAsync(buf)) > 0) { ms.Write(buf, 0, n); got += n; }
                        _bytes = ms.ToArray();
                        if (!resp.IsSuccessStatusCode) error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    }
                }
                catch (Exception e) { error = e.Message; }
                done = true;
            });
        }
        public string url { get; }
        public bool isDone => done && Time.frameCount > frame;
        public string error { get; private set; }
        public float progress => done ? 1f : length > 0 ? (float)got / length : 0f;
        public byte[] bytes => done ? _bytes ?? new byte[0] : new byte[0];
        public string text => done && _bytes != null ? System.Text.Encoding.UTF8.GetString(_bytes) : "";
        public override bool keepWaiting => !isDone;
        public void Dispose() { }
    }
}
