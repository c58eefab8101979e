/*
 * Serializable key record: user type, user ID, parent key, activation, expiration and modified
 * values stored as longs, and a blocked flag.
 */
using System;

namespace Serializables
{
    [Serializable]
    public class UserKey
    {
        public string userType;
        public string userId;
        public string parentKey;
        public long activation;
        public long expiration;
        public long modified;
        public bool blocked;
    }
}
