/*
 * Holds the signed-in user's record in memory and mirrors single-field edits to the database.
 * Reads get an id token from TokenManager, load users/{userId} once and keep it in currentUserInfo
 * until DisposeCurrentUserInfo clears it. Most writes first get an id token, then PUT one value
 * under the user's path, and only after the server accepts it update the cached copy if one is
 * loaded. Removals write JSON null instead of a value. The getters read only the cache, falling
 * back to stored names or flags when no record is loaded.
 */
using Serializables;
using System;
using UnityEngine;
using CodeStage.AntiCheat.Storage;

namespace Managers {
    public class UserInfoManager : MonoBehaviour
    {
        private UserInfo currentUserInfo;
        /// <summary>
        /// userAdminFlag holds the computed answer and userAdminCached marks that it has been
        /// computed; nothing in this class resets either.
        /// </summary>
        private bool userAdminFlag = false;
        private bool userAdminCached = false;
        // Set when the server accepted the staff password at the password gate
        public bool staffPasswordAccepted = false;
        /// <summary>
        /// Replaces the whole changeableInfo node with userInfo, unlike the per-field setters
        /// below, and leaves the cached record as it was.
        /// </summary>
        public void UpdatePrivateUserInfo(ChangeablePrivateUserInfo userInfo, Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                APIs.DatabaseAPI.PutObject($"users/" + FirebaseManager.Instance.tokenManager.userId + "/privateInfo/changeableInfo", idToken, userInfo, callback, fallback);
            }, fallback);
        }
        public void GetLocalUserInfo(Action<UserInfo> callback, Action<Exception> fallback)
        {
            // Once loaded, the record is served from memory, and callback receives that same
            // instance; call DisposeCurrentUserInfo to force a new read.
            if (currentUserInfo != null)
            {
                GARRANEXDebug.Log("success got cached user info ");
                callback(currentUserInfo);
            }
            else
            {
                // A failure in either the token exchange or the read reaches fallback and leaves
                // currentUserInfo null, so the next call tries again.
                FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
                {
                    Debug.Log("Getting user info for " + FirebaseManager.Instance.tokenManager.userId);
                    // userId is read inside the token callback, after GetIdToken may have
                    // refreshed it from the exchange.
                    APIs.DatabaseAPI.GetObject($"users/" + FirebaseManager.Instance.tokenManager.userId, idToken, (UserInfo userInfo) =>
                    {
                        GARRANEXDebug.Log("Got user info from DB");
                        currentUserInfo = userInfo;
                        callback(currentUserInfo);
                    }, (Exception exception) => 
                    {
                        GARRANEXDebug.Log("Error in GetObject");
                        fallback(exception);
                    });
                }, (Exception exception) =>
                {
                    GARRANEXDebug.Log("Error in GetIDToken");
                    fallback(exception);
                });
            }
        }

        /// <summary>
        /// Reads another user's publicInfo subtree; the result is not cached.
        /// </summary>
        public void GetRemoteUserPublicInfo(string userId, Action<PublicUserInfo> callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                APIs.DatabaseAPI.GetObject($"users/" + userId + "/publicInfo", idToken, callback, fallback);
            }, fallback);
        }

        public void ChangeNickname(string nickname, Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                // nickname lives under privateInfo, while country and groupName below go under
                // publicInfo, the subtree that GetRemoteUserPublicInfo reads.
                APIs.DatabaseAPI.PutObject($"users/" + FirebaseManager.Instance.tokenManager.userId + "/privateInfo/changeableInfo/nickname", idToken, nickname, () =>
                {
                    // The ?. assignment skips the cache update when no record is loaded; the next
                    // GetLocalUserInfo then reads the new value from the server.
                    currentUserInfo?.privateInfo.changeableInfo.nickname = nickname;
                    callback();
                }, fallback);
            }, fallback);
        }

        public void ChangeCountry(string country, Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                APIs.DatabaseAPI.PutObject($"users/" + FirebaseManager.Instance.tokenManager.userId + "/publicInfo/changeableInfo/country", idToken, country, () =>
                {
                    currentUserInfo?.publicInfo.changeableInfo.country = country;
                    callback();
                }, fallback);
            }, fallback);
        }

        public void ChangeGroupName(string groupName, Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                APIs.DatabaseAPI.PutObject($"users/" + FirebaseManager.Instance.tokenManager.userId + "/publicInfo/changeableInfo/groupName", idToken, groupName, () =>
                {
                    currentUserInfo?.publicInfo.changeableInfo.groupName = groupName;
                    callback();
                }, fallback);
            }, fallback);
        }

        // For items

        public void AddItem(string item, Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                // item becomes a path segment as given and is stored with the value true; adding
                // the same item twice rewrites the same entry.
                APIs.DatabaseAPI.PutObject($"users/" + FirebaseManager.Instance.tokenManager.userId + "/privateInfo/changeableInfo/collectedItems/" + item, idToken, true, () =>
                {
                    currentUserInfo?.privateInfo.changeableInfo.collectedItems[item] = true;
                    callback();
                }, fallback);
            }, fallback);
        }

        public void RemoveItem(string item, Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                // Writing the JSON literal null is how entries are removed here; on success the
                // cached map drops the same key.
                APIs.DatabaseAPI.PutJSON($"users/" + FirebaseManager.Instance.tokenManager.userId + "/privateInfo/changeableInfo/collectedItems/" + item, idToken, "null", () =>
                {
                    currentUserInfo?.privateInfo.changeableInfo.collectedItems.Remove(item);
                    callback();
                }, fallback);
            }, fallback);
        }

        public void RemoveAllItems(Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                // Nulls the whole collectedItems node, then empties the cached map to match.
                APIs.DatabaseAPI.PutJSON($"users/" + FirebaseManager.Instance.tokenManager.userId + "/privateInfo/changeableInfo/collectedItems", idToken, "null", () =>
                {
                    currentUserInfo?.privateInfo.changeableInfo.collectedItems.Clear();
                    callback();
                }, fallback);
            }, fallback);
        }

        // For Block List

        public void AddBlockedID(string blockedID, Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                // Blocked and muted ids follow the same pattern as items: true adds one, null
                // removes one, and null on the parent node removes them all.
                APIs.DatabaseAPI.PutObject($"users/" + FirebaseManager.Instance.tokenManager.userId + "/privateInfo/changeableInfo/blockedUserIds/" + blockedID, idToken, true, () =>
                {
                    currentUserInfo?.privateInfo.changeableInfo.blockedUserIds[blockedID] = true;
                    callback();
                }, fallback);
            }, fallback);
        }

        public void RemoveBlockedID(string blockedID, Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                APIs.DatabaseAPI.PutJSON($"users/" + FirebaseManager.Instance.tokenManager.userId + "/privateInfo/changeableInfo/blockedUserIds/" + blockedID, idToken, "null", () =>
                {
                    currentUserInfo?.privateInfo.changeableInfo.blockedUserIds.Remove(blockedID);
                    callback();
                }, fallback);
            }, fallback);
        }

        public void RemoveAllBlockedIDs(Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                APIs.DatabaseAPI.PutJSON($"users/" + FirebaseManager.Instance.tokenManager.userId + "/privateInfo/changeableInfo/blockedUserIds", idToken, "null", () =>
                {
                    currentUserInfo?.privateInfo.changeableInfo.blockedUserIds.Clear();
                    callback();
                }, fallback);
            }, fallback);
        }

        // For muted users
        public void AddMutedID(string mutedID, Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                APIs.DatabaseAPI.PutObject($"users/" + FirebaseManager.Instance.tokenManager.userId + "/privateInfo/changeableInfo/mutedUserIds/" + mutedID, idToken, true, () =>
                {
                    currentUserInfo?.privateInfo.changeableInfo.mutedUserIds[mutedID] = true;
                    callback();
                }, fallback);
            }, fallback);
        }

        public void RemoveMutedID(string mutedID, Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                APIs.DatabaseAPI.PutJSON($"users/" + FirebaseManager.Instance.tokenManager.userId + "/privateInfo/changeableInfo/mutedUserIds/" + mutedID, idToken, "null", () =>
                {
                    currentUserInfo?.privateInfo.changeableInfo.mutedUserIds.Remove(mutedID);
                    callback();
                }, fallback);
            }, fallback);
        }

        public void RemoveAllMutedIDs(Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                APIs.DatabaseAPI.PutJSON($"users/" + FirebaseManager.Instance.tokenManager.userId + "/privateInfo/changeableInfo/mutedUserIds", idToken, "null", () =>
                {
                    currentUserInfo?.privateInfo.changeableInfo.mutedUserIds.Clear();
                    callback();
                }, fallback);
            }, fallback);
        }


        public string GetNickName()
        {
            if (currentUserInfo != null)
            {
                // Joins first and last name with a space, so "A" and "B" give "A B", and two empty
                // names give a single space.
                return currentUserInfo.privateInfo.changeableInfo.firstName + " " + currentUserInfo.privateInfo.changeableInfo.lastName;
            }
            else if (AppManager.instance.passwordAuth)
            {
                // Without a loaded record, password sign-in reads the names kept in ObscuredPrefs,
                // and other modes return NoName.
                return ObscuredPrefs.GetString("firstName", "") + " " + ObscuredPrefs.GetString("lastName", "");
            }
            else return "NoName";
        }
        public string GetFirstName()
        {
            if (currentUserInfo != null)
            {
                return currentUserInfo.privateInfo.changeableInfo.firstName;
            }
            else if (AppManager.instance.passwordAuth)
            {
                return ObscuredPrefs.GetString("firstName", "");
            }
            else return "NoName";
        }
        public bool isUserAdmin()
        {
            // skipAuth grants admin before the cache is checked.
            if (AppManager.instance.skipAuth) return true;
            if (userAdminCached)
            {
                return userAdminFlag;
            }
            if (currentUserInfo != null)
            {
                // A case-insensitive substring match after trimming, so "Admin", " superadmin "
                // and "ADMIN_2" all count.
                userAdminFlag = currentUserInfo.privateInfo.unChangeableInfo.userType.Trim().ToLower().Contains("admin");
                userAdminCached = true;
                return userAdminFlag;
            }
            else if (AppManager.instance.passwordAuth)
            {
                // The password path returns staffPasswordAccepted directly without caching it, so
                // it reflects later changes to that field.
                return staffPasswordAccepted;
            }
            return false;
        }

        public string GetUserType()
        {
            if (currentUserInfo != null)
            {
                // Trimmed like the check in isUserAdmin; empty when no record is loaded.
                return currentUserInfo.privateInfo.unChangeableInfo.userType.Trim();
            }
            else return string.Empty;
        }

        public string GetUserCategory()
        {
            if (currentUserInfo != null)
            {
                return currentUserInfo.privateInfo.changeableInfo.cat.Trim();
            }
            else return string.Empty;
        }
        public void SetUserCategory(string category, Action callback, Action<Exception> fallback)
        {
            // Unlike the other setters, this one changes the cached category before the write is
            // sent, and the change stays even if the write fails.
            currentUserInfo?.privateInfo.changeableInfo.cat = category;
            FirebaseManager.Instance.tokenManager.GetIdToken((string idToken) =>
            {
                APIs.DatabaseAPI.PutObject($"users/" + FirebaseManager.Instance.tokenManager.userId + "/privateInfo/changeableInfo/cat", idToken, category, () =>
                {
                    callback();
                }, fallback);
            }, fallback);
        }

        public string GetOrg()
        {
            if (currentUserInfo != null)
            {
                // Returned untrimmed, unlike the type and the category.
                return currentUserInfo.privateInfo.changeableInfo.org;
            }
            else return string.Empty;
        }

        public void DisposeCurrentUserInfo()
        {
            // Only the record is dropped; the cached admin answer survives.
            currentUserInfo = null;
        }
    }
}
