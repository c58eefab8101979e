/*
 * Serializable token holder with its expiry stored as an int expiresIn and a float expiresAt.
 */
using System;

namespace Serializables
{
    [Serializable]
    public class AgTokenResponse
    {
        public string token;
        public int expiresIn;
        public float expiresAt;
    }
}
