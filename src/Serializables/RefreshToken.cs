/*
 * Serializable authentication payloads. AuthInfo carries an ID token, a user ID and an expiry kept
 * as a string. AuthResponse carries a refresh token or an error text with an error code.
 */
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace Serializables
{
    [Serializable]
    public class AuthInfo
    {
        public string id_token;
        public string user_id;
        public string expires_in;
    }
    [Serializable]
    public class AuthResponse
    {
        public string refreshToken;
        public string error;
        public string errorCode;
    }
}
