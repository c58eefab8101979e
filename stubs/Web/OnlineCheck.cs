// Stand-in for Crosstales OnlineCheck: Refresh really checks, by a request (through the backend address setting)
// to the IP lookup, and raises OnOnlineCheckComplete on the main thread.
using UnityEngine;
using UnityEngine.Networking;

namespace Crosstales.OnlineCheck
{
    public delegate void OnlineCheckComplete(bool isConnected, NetworkReachability networkReachability);

    public class OnlineCheck
    {
        static OnlineCheck instance;
        public static OnlineCheck Instance => instance ??= new OnlineCheck();
        public event OnlineCheckComplete OnOnlineCheckComplete;

        static OnlineCheck() => Engine.resetting += () => instance = null;

        public void Refresh()
        {
            var request = new UnityWebRequest("https://api64.ipify.org", "GET") { downloadHandler = new DownloadHandlerBuffer() };
            request.SendWebRequest().completed += _ =>
            {
                bool ok = !request.isNetworkError && !request.isHttpError;
                OnOnlineCheckComplete?.Invoke(ok, ok ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable);
            };
        }
    }
}
