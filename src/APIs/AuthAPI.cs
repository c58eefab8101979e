/*
 * Exchanges a stored refresh token for fresh credentials by posting to the secure-token endpoint.
 * The parsed AuthInfo goes to callback, and request failures go to fallback.
 */
using System;
using UnityEngine;
using Proyecto26;
using Serializables;


namespace APIs
{
    public static class AuthAPI
    {
        public static string lastInputtedKey;
        private const string APIKey = "YOUR_FIREBASE_WEB_API_KEY";
        private const string AuthURL = "https://securetoken.googleapis.com/v1/";

        public static void ExchangeRefreshTokenForUserInfo(string refreshToken, Action<AuthInfo> callback, Action<Exception> fallback)
        {
            var postString = "{\"grant_type\":\"refresh_token\",\"refresh_token\":\"" + refreshToken + "\"}";
            // The API key travels as a query parameter, while the body carries grant_type and the
            // token.
            RestClient.Post($"{AuthURL}token?key={APIKey}", postString).Then(response =>
            {
                callback(StringSerializationAPI.Deserialize(typeof(AuthInfo), response.Text) as AuthInfo);
            }).Catch(fallback);
        }
    }
}
