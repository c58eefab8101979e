/*
 * Keeps the signed-in user's refresh token and user id in ObscuredPrefs and turns the refresh
 * token into short-lived id tokens for database calls, caching the latest one in memory. Sign-in
 * posts an access key with device details to a remote function and stores the refresh token it
 * returns. Sign-out and DisposeRefreshToken clear both stored values. GetIdToken depends on the
 * refreshToken field that Awake loads or sign-in sets.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;
using APIs;
using Serializables;
using CodeStage.AntiCheat.Storage;
using UnityEngine.SceneManagement;
using TMPro;


namespace Managers {
    public class TokenManager : MonoBehaviour {

        public string refreshToken;
        public string userId;


        void Awake()
        {
            // Empty defaults mean no stored session; reading both values at startup lets
            // GetIdToken work without a new sign-in.
            refreshToken = ObscuredPrefs.GetString("RefreshToken", "");
            userId = ObscuredPrefs.GetString("UserId", "");
        }

        /// <summary>
        /// Measured in Time.time seconds; -1 marks it unknown, which forces an exchange on the next
        /// GetIdToken.
        /// </summary>
        private float tokenExpiryTime = -1;

        private string cachedIDToken;

        public void GetIdToken(Action<string> callback, Action<Exception> fallback)
        {
            // The cached token is reused only while more than 600 seconds remain: with expires_in
            // "3600" received at Time.time 100, expiry is 3700 and the cache serves calls until
            // Time.time reaches 3100.
            if (!string.IsNullOrEmpty(cachedIDToken) && tokenExpiryTime > 0 && Time.time + 600 < tokenExpiryTime)
            {
                callback(cachedIDToken);
            }
            else
            {
                // Each exchange also refreshes userId from the response and persists it, so paths
                // built from userId afterwards use the server's value.
                AuthAPI.ExchangeRefreshTokenForUserInfo(refreshToken, userInfo =>
                {
                    userId = userInfo.user_id;
                    ObscuredPrefs.SetString("UserId", userId);

                    cachedIDToken = userInfo.id_token;
                    // callback runs before the new expiry is recorded, so a GetIdToken call made
                    // from inside it still sees the old expiry and exchanges again.
                    callback(userInfo.id_token);
                    GARRANEXDebug.Log("Got refresh token - pre parse");
                    // An expires_in that isn't a number leaves the expiry at -1, so the token is
                    // returned but never served from the cache.
                    if (float.TryParse(userInfo.expires_in, out float exp))
                    {
                        tokenExpiryTime = Time.time + exp;
                    }
                    else
                    {
                        tokenExpiryTime = -1f;
                    }
                    GARRANEXDebug.Log("GOT refresh token");

                }, exception =>
                {
                    GARRANEXDebug.Log("Error in Exchange refreshtokenforuserinfo");
                    fallback(exception);
                });
            }
        }

        /// <summary>
        /// Because the method is async void, callers learn the outcome only through callback or
        /// fallback. The bool passed to fallback is true only for a blocked account.
        /// </summary>
        public async void UpdateRefreshTokenFromKey(string key, Action callback, Action<Exception, bool> fallback, string firstName = "", string lastName = "", string orgName = "", string category = "")
        {
            GARRANEXDebug.LogError("calling sign in with key ");
            var dictionary = new Dictionary<string, string> { { "Key", key }, { "DeviceId", SystemInfo.deviceUniqueIdentifier } };
            WebClient client = new WebClient();
            string externalIp;
            try
            {
                // The public address lookup must succeed before the sign-in function is called; if
                // it fails, the method stops with fallback(exception, false).
                externalIp = await client.DownloadStringTaskAsync("https://api64.ipify.org");
            }
            catch (Exception exception)
            {
                fallback(exception, false);
                return;
            }
            dictionary.Add("DeviceIP", externalIp);
            dictionary.Add("FirstName", firstName);
            dictionary.Add("LastName", lastName);
            dictionary.Add("Organization", orgName);
            dictionary.Add("Category", category);
            FunctionsAPI.CallFunction("signInWithKey", dictionary, response =>
            {
                ParseSignInResponse(response, callback, fallback);
            }, error =>
            {
                fallback(error, false);
            });
        }

        private void ParseSignInResponse(string response, Action callback, Action<Exception, bool> fallback)
        {
            var authResponse = StringSerializationAPI.Deserialize(typeof(AuthResponse), response) as AuthResponse;
            // Any error value other than the empty string counts as failure. Codes 1, 4 and 7 get
            // fixed messages, other codes pass on the server's text, and the stored refresh token
            // stays unchanged.
            if (authResponse.error != "")
            {
                switch (authResponse.errorCode)
                {
                    case "1":
                        fallback(new Exception("1: This account was blocked. Contact us if you believe this is a mistake."), true);
                        break;
                    case "4":
                        fallback(new Exception("4: Account doesn't exist yet"), false);
                        break;
                    case "7":
                        fallback(new Exception("7: Created normal user"), false);
                        break;
                    default:
                        fallback(new Exception(authResponse.error), false);
                        break;
                }
                return;
            }
            // Persisting the token lets Awake restore the session on the next launch; userId is
            // filled in later by the first GetIdToken exchange.
            refreshToken = authResponse.refreshToken;
            ObscuredPrefs.SetString("RefreshToken", refreshToken);
            callback();
        }

        public void SignOut(string key, Action callback, Action<Exception> fallback)
        {
            var functionName = "signOutWithKey";
            var dictionary = new Dictionary<string, string> { { "Key", key } };
            FunctionsAPI.CallFunction(functionName, dictionary, (string response) =>
            {
                GARRANEXDebug.Log("sign out with key callback");
                // The function answers with a plain code: "1" clears local credentials and then
                // calls callback, "10" means an unknown key, and any other numeric code is
                // appended to the error message.
                switch (response)
                {
                    case "10":
                        fallback(new Exception("The key inputted doesn't exist"));
                        break;
                    case "1":
                        FirebaseManager.instance.tokenManager.DisposeRefreshToken();
                        callback();
                        break;
                    default:
                        if (int.TryParse(response, out int valueInt))
                        {
                            fallback(new Exception("Sign out error! Please try again. " + response));
                        }
                        else
                        {
                            fallback(new Exception("Sign out error! Please try again."));
                        }
                        break;
                }
            }, fallback);
        }

        /// <summary>
        /// Clears memory and storage together; cachedIDToken and tokenExpiryTime are not touched
        /// here.
        /// </summary>
        public void DisposeRefreshToken()
        {
            refreshToken = "";
            userId = "";
            ObscuredPrefs.DeleteKey("RefreshToken");
            ObscuredPrefs.DeleteKey("UserId");
        }

        public void DeleteAccount(string key, Action callback, Action<Exception> fallback)
        {
            FirebaseManager.instance.userInfoManager.GetLocalUserInfo(userInfo =>
            {
                // The key is checked against the record from GetLocalUserInfo, which may be a
                // cached copy, before anything is written.
                if (userInfo.privateInfo.unChangeableInfo.key != key)
                {
                    fallback(new Exception("The key inputted is incorrect."));
                    return;
                }
                GetIdToken(idToken =>
                {
                    // Only sets a deleteAccount flag to true in the user's changeable info;
                    // callback runs once that write succeeds.
                    DatabaseAPI.PutObject($"users/{userId}/privateInfo/changeableInfo/deleteAccount", idToken, true, callback, fallback);
                }, fallback);
            }, fallback);

        }

        public void GetAgToken(string agoraUserId, string channelName, Action<AgTokenResponse> callback, Action<Exception> fallback)
        {
            var functionName = "generateToken";
            if (string.IsNullOrEmpty(functionName))
            {
                ToastManager.instance.showToast("Ag Token Error");
                return;
            }
            // The function receives the app credentials, the channel and the user id as Params,
            // and its JSON answer is parsed into AgTokenResponse.
            var dictionary = new Dictionary<string, string>();
            dictionary.Add("AppID", "YOUR_AGORA_APP_ID");
            dictionary.Add("AppCertificate", "YOUR_AGORA_APP_CERTIFICATE");
            dictionary.Add("ChannelName", channelName);
            dictionary.Add("UserId", agoraUserId);
            FunctionsAPI.CallFunctionAgServer(functionName, dictionary, response =>
            {
                ParseAgTokenResponse(response, callback);
            }, error =>
            {
                fallback(error);
            });
        }

        private void ParseAgTokenResponse(string response, Action<AgTokenResponse> callback)
        {
            var agTokenResponse = StringSerializationAPI.Deserialize(typeof(AgTokenResponse), response) as AgTokenResponse;
            callback(agTokenResponse);
        }
    }
}
