// Stand-in for Unity Remote Config (Unity.RemoteConfig): fetches a flat JSON object of settings over HTTP from
// https://remote-config.example/settings (through the backend address setting) and raises FetchCompleted.
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Unity.RemoteConfig
{
    public enum ConfigOrigin { Default, Remote }

    public class ConfigResponse
    {
        public ConfigOrigin requestOrigin;
    }

    public class RuntimeConfig
    {
        internal JObject config = new JObject();

        public bool GetBool(string key, bool defaultValue = false) => Get(key, defaultValue);
        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public string GetString(string key, string defaultValue = "") => Get(key, defaultValue);

        T Get<T>(string key, T defaultValue)
        {
            try { return config.TryGetValue(key, out var v) && v.Type != JTokenType.Null ? v.ToObject<T>() : defaultValue; }
            catch (Exception) { return defaultValue; }
        }
    }

    public static class ConfigManager
    {
        const string SettingsURL = "https://remote-config.example/settings";
        public static event Action<ConfigResponse> FetchCompleted;
        public static RuntimeConfig appConfig { get; private set; } = new RuntimeConfig();

        static ConfigManager() => Engine.resetting += () => { appConfig = new RuntimeConfig(); FetchCompleted = null; };

        /// <summary>
        /// Both attribute structs are ignored and nothing is sent with the request, whereas Remote
        /// Config sends them to its service when fetching.
        /// </summary>
        public static void FetchConfigs<T, T2>(T userAttributes, T2 appAttributes) where T : struct where T2 : struct
        {
            var request = new UnityWebRequest(SettingsURL, "GET") { downloadHandler = new DownloadHandlerBuffer() };
            request.SendWebRequest().completed += _ =>
            {
                var response = new ConfigResponse { requestOrigin = ConfigOrigin.Default };
                if (!request.isNetworkError && !request.isHttpError)
                {
                    try
                    {
                        appConfig.config = JObject.Parse(request.downloadHandler.text);
                        response.requestOrigin = ConfigOrigin.Remote;
                    }
                    catch (Exception e) { Debug.LogWarning("Remote config: " + e.Message); }
                }
                FetchCompleted?.Invoke(response);
            };
        }
    }
}
