// Stand-in for the Proyecto26 REST client and the RSG promises it hands back, built on the UnityWebRequest
// stand-in: real HTTP requests, callbacks on the main thread, a non-2xx status rejects with a RequestException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Proyecto26
{
    public class RequestHelper
    {
        public string Uri;
        public string Method;
        public string BodyString;
        /// <summary>Added to the query string.</summary>
        public Dictionary<string, string> Params;
        /// <summary>Seconds.</summary>
        public int? Timeout;
    }

    public class ResponseHelper
    {
        public string Text { get; internal set; }
    }

    public class RequestException : Exception
    {
        public RequestException(string message) : base(message) { }
    }

    public static class RestClient
    {
        public static Promise<ResponseHelper> Get(string url) => Request(new RequestHelper { Uri = url, Method = "GET" });
        public static Promise<ResponseHelper> Post(string url, string bodyString) => Request(new RequestHelper { Uri = url, Method = "POST", BodyString = bodyString });
        public static Promise<ResponseHelper> Put(string url, string bodyString) => Request(new RequestHelper { Uri = url, Method = "PUT", BodyString = bodyString });

        public static Promise<ResponseHelper> Request(RequestHelper options)
        {
            var promise = new Promise<ResponseHelper>();
            string url = options.Uri;
            if (options.Params != null && options.Params.Count > 0)
                url += (url.Contains('?') ? "&" : "?") + string.Join("&", options.Params.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            var request = new UnityWebRequest(url, options.Method) { downloadHandler = new DownloadHandlerBuffer(), timeout = options.Timeout ?? 0 };
            if (options.BodyString != null)
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(options.BodyString)) { contentType = "application/json" };
            request.SendWebRequest().completed += _ =>
            {
                string text = request.downloadHandler.text;
                // Only the error text is kept here, while the library's RequestException also
                // carries the status code, the error flags and the server's response.
                if (request.isNetworkError || request.isHttpError) promise.Reject(new RequestException(request.error));
                else promise.Resolve(new ResponseHelper { Text = text });
                request.Dispose();
            };
            return promise;
        }
    }
}

namespace RSG
{
    /// <summary>A promise: handlers run when it settles; an exception thrown in one rejects the promise it returned.</summary>
    public class Promise
    {
        readonly List<Action> waiting = new List<Action>();
        object value;
        Exception error;
        bool settled;

        internal void Resolve(object result) => Settle(result, null);
        internal void Reject(Exception e) => Settle(null, e);

        void Settle(object result, Exception e)
        {
            // A second Resolve or Reject is silently ignored here, whereas RSG throws a
            // PromiseStateException for a promise that is already settled.
            if (settled) return;
            value = result;
            error = e;
            settled = true;
            if (e != null && waiting.Count == 0) Debug.LogException(e);
            foreach (var a in waiting) a();
            waiting.Clear();
        }

        protected Promise Chain(Action<object> onResolved, Action<Exception> onRejected)
        {
            var next = new Promise();
            Action run = () =>
            {
                try
                {
                    if (error == null) onResolved(value);
                    else if (onRejected != null) onRejected(error);
                    else { next.Reject(error); return; }
                    next.Resolve(null);
                }
                catch (Exception e) { next.Reject(e); }
            };
            if (settled) run(); else waiting.Add(run);
            return next;
        }

        public Promise Catch(Action<Exception> onRejected) => Chain(_ => { }, onRejected);
    }

    public class Promise<T> : Promise
    {
        public Promise Then(Action<T> onResolved) => Chain(v => onResolved((T)v), null);
    }
}
