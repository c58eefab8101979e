/*
 * Wraps a REST JSON store whose data is addressed by slash-separated paths. Each call builds a URL
 * from the base address, the path and .json, adds the id token as an auth query parameter when one
 * is given, and sends GET, PUT or PATCH through RestClient. The typed Get, Put and Update methods
 * only convert between objects and JSON with StringSerializationAPI, then delegate to their JSON
 * counterparts. Success invokes callback with the response text, or with nothing for writes, and
 * request failures reach fallback through Catch. No method returns a value, so callers continue
 * only inside the callbacks.
 */
using System;
using Serializables;
using Proyecto26;

namespace APIs
{
    public static class DatabaseAPI
    {
        private const string DatabaseURL = "https://app-database.example/";

        /// <summary>
        /// Casts the deserialized object to T, so the JSON stored at path must match T's shape, for
        /// example UserInfo for users/{id}.
        /// </summary>
        public static void GetObject<T>(string path, string idToken, Action<T> callback, Action<Exception> fallback)
        {
            GetJSON(path, idToken, json =>
            {
                callback((T)StringSerializationAPI.Deserialize(typeof(T), json));
            }, fallback);
        }

        /// <summary>
        /// Same as GetObject, but the URL carries no auth parameter.
        /// </summary>
        public static void GetObjectNotAuth<T>(string path, Action<T> callback, Action<Exception> fallback)
        {
            GetJSONNotAuth(path, json =>
            {
                callback((T)StringSerializationAPI.Deserialize(typeof(T), json));
            }, fallback);
        }

        public static void GetJSON(string path, string idToken, Action<string> callback, Action<Exception> fallback)
        {
            RestClient.Get($"{DatabaseURL}/{path}.json?auth=" + idToken)
                  .Then(response =>
                  {
                      callback(response.Text);
                  })
                  .Catch(fallback);
        }

        public static void GetJSONNotAuth(string path, Action<string> callback, Action<Exception> fallback)
        {
            RestClient.Get($"{DatabaseURL}/{path}.json")
                  .Then(response =>
                  {
                      callback(response.Text);
                  })
                  .Catch(fallback);
        }

        /// <summary>
        /// Serializes obj with its static type T, then replaces whatever value is stored at path.
        /// </summary>
        public static void PutObject<T>(string path, string idToken, T obj, Action callback, Action<Exception> fallback)
        {
            PutJSON(path, idToken, StringSerializationAPI.Serialize(typeof(T), obj), callback, fallback);
        }

        public static void PutJSON(string path, string idToken, string json, Action callback, Action<Exception> fallback)
        {
            RestClient.Put($"{DatabaseURL}/{path}.json?auth=" + idToken, json)
                  .Then(response =>
                  {
                      callback();
                  })
                  .Catch(fallback);
        }

        public static void UpdateObject<T>(string path, string idToken, T obj, Action callback, Action<Exception> fallback)
        {
            UpdateJSON(path, idToken, StringSerializationAPI.Serialize(typeof(T), obj), callback, fallback);
        }

        public static void UpdateJSON(string path, string idToken, string json, Action callback, Action<Exception> fallback)
        {
            // Sends PATCH rather than PUT, so the body is applied as changes to the node instead
            // of replacing it whole as PutJSON does.
            RequestHelper helper = new RequestHelper
            {
                Uri = $"{DatabaseURL}/{path}.json?auth=" + idToken,
                BodyString = json,
                Method = "PATCH"
            };

            RestClient.Request(helper)
                  .Then(response =>
                  {
                      callback();
                  })
                  .Catch(fallback);
        }
    }
}
