// Stand-in for UnityEngine.Networking (UnityWebRequest, its handlers, UnityWebRequestTexture): real HTTP requests
// made with HttpClient on a background task and completed on the main thread; plus BackendAddress, the one
// address setting through which every request that leaves the program goes.
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>With VENUE_BACKEND_URL set, https://HOST/PATH?QUERY goes to {VENUE_BACKEND_URL}/HOST/PATH?QUERY.</summary>
    public static class BackendAddress
    {
        public static string Rewrite(string url)
        {
            string backend = Environment.GetEnvironmentVariable("VENUE_BACKEND_URL")?.TrimEnd('/');
            int scheme = url?.IndexOf("://", StringComparison.Ordinal) ?? -1;
            if (string.IsNullOrEmpty(backend) || scheme < 0 || !url.StartsWith("http") || url.StartsWith(backend)) return url;
            return backend + "/" + url.Substring(scheme + 3);
        }

        /// <summary>Sends the one System.Net.WebClient address (the IP lookup) through the rewrite; call before TokenManager runs.</summary>
        public static void Install() => WebRequest.RegisterPrefix("https://api64.ipify.org", new Redirect());

        class Redirect : IWebRequestCreate
        {
            public WebRequest Create(Uri uri) => new Tracked(WebRequest.CreateHttp(Rewrite(uri.AbsoluteUri)));
        }

        /// <summary>Frames wait for the request, as for UnityWebRequest.</summary>
        class Tracked : WebRequest
        {
            readonly WebRequest inner;
            public Tracked(WebRequest inner) { this.inner = inner; }
            public override Uri RequestUri => inner.RequestUri;
            public override IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
            {
                Engine.BeginExternal();
                return inner.BeginGetResponse(callback, state);
            }
            public override WebResponse EndGetResponse(IAsyncResult result)
            {
                try { return inner.EndGetResponse(result); }
                finally { Engine.EndExternal(() => { }); }
            }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
        readonly string url, method;

        public DownloadHandler downloadHandler;
        public UploadHandler uploadHandler;
        /// <summary>Seconds; 0 waits for ever.</summary>
        public int timeout;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        static UnityWebRequest() => BackendAddress.Install();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Engine.BeginExternal();
            Task.Run(async () =>
            {
                long code = 0;
                string err = null;
                byte[] body = new byte[0];
                try
                {
                    // Unlike Unity, the address first goes through BackendAddress.Rewrite, so with
                    // VENUE_BACKEND_URL set the request reaches that backend instead.
                    using var message = new HttpRequestMessage(new HttpMethod(method), BackendAddress.Rewrite(url));
                    if (uploadHandler != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data);
                        message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                    }
                    using var cts = new CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan);
                    using var response = await client.SendAsync(message, cts.Token);
                    body = await response.Content.ReadAsByteArrayAsync(cts.Token);
                    code = (long)response.StatusCode;
                    if (code >= 400) err = $"HTTP/1.1 {code} {response.ReasonPhrase}";
                }
                catch (OperationCanceledException) { err = "Request timeout"; }
                catch (Exception e) { err = "Cannot connect to destination host: " + (e.InnerException ?? e).Message; }
                Engine.EndExternal(() =>
                {
                    responseCode = code;
                    error = err;
                    isNetworkError = code == 0;
                    downloadHandler?.Receive(body);
                    op.Complete();
                });
            });
            return op;
        }

        /// <summary>
        /// Does nothing here, whereas Unity's Dispose releases the request and its handlers.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        byte[] bytes = new byte[0];
        public string text => Encoding.UTF8.GetString(data);
        public byte[] data => bytes;
        internal virtual void Receive(byte[] received) => bytes = received;
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>Hands back a texture of the image's size.</summary>
    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override void Receive(byte[] bytes)
        {
            base.Receive(bytes);
            texture = new Texture2D(2, 2);
            texture.LoadImage(bytes);
        }
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType = "application/octet-stream";
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}
