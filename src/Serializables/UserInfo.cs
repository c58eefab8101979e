/*
 * User profile tree serialized as one object. UserInfo splits into public and private parts, and
 * each of those splits again into changeable and unchangeable groups. Every nested object and
 * dictionary is created by a field initializer, so a newly constructed UserInfo has no null
 * branches and code can set fields or add entries directly.
 */
using System;
using System.Collections.Generic;

namespace Serializables
{
    [Serializable]
    public class UnchangeablePublicUserInfo
    {
        
    }

    [Serializable]
    public class ChangeablePublicUserInfo
    {
        public string country;
        public string groupName;
    }

    [Serializable]
    public class PublicUserInfo
    {
        public ChangeablePublicUserInfo changeableInfo = new ChangeablePublicUserInfo();
        public UnchangeablePublicUserInfo unChangeableInfo = new UnchangeablePublicUserInfo();
    }

    [Serializable]
    public class UnChangeablePrivateUserInfo
    {
        public string userType;
        public string key;
    }

    [Serializable]
    public class ChangeablePrivateUserInfo
    {
        public string nickname;
        public string firstName;
        public string lastName;
        public string org;
        public string cat;
        /// <summary>
        /// Each dictionary maps an item or user ID to a bool and starts empty.
        /// </summary>
        public Dictionary<string, bool> collectedItems = new Dictionary<string, bool>();
        public Dictionary<string, bool> blockedUserIds = new Dictionary<string, bool>();
        public Dictionary<string, bool> mutedUserIds = new Dictionary<string, bool>();


    }

    [Serializable]
    public class PrivateUserInfo
    {
        public ChangeablePrivateUserInfo changeableInfo = new ChangeablePrivateUserInfo();
        public UnChangeablePrivateUserInfo unChangeableInfo = new UnChangeablePrivateUserInfo();
    }

    [Serializable]
    public class UserInfo
    {
        public PublicUserInfo publicInfo = new PublicUserInfo();
        public PrivateUserInfo privateInfo = new PrivateUserInfo();
    }
}
