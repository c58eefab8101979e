/*
 * Reads and writes poster preferences and poster records in the database. Each method first asks
 * the token manager for an ID token, then passes that token with a fixed path to DatabaseAPI. The
 * same fallback receives both a token failure and a database failure, so the caller gets one error
 * callback either way. Per-poster paths append posterID to spacedata/posterdata.
 */
using APIs;
using Serializables;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Managers
{

    public class SpaceDataManager : MonoBehaviour
    {
        /// <summary>
        /// Stores val as a bool at spacedata/prefs/posters, the path GetPostersShown reads back.
        /// </summary>
        public void SetPostersShown(bool val, Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((idToken) =>
            {
                DatabaseAPI.PutObject("spacedata/prefs/posters", idToken, val, callback, fallback);
            }, fallback);
        }

        public void GetPostersShown(Action<bool> callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((idToken) =>
            {
                DatabaseAPI.GetObject<bool>("spacedata/prefs/posters", idToken, callback, fallback);
            }, fallback);
        }

        /// <summary>
        /// Returns the whole posterdata node as a dictionary keyed by poster ID, the same keys that
        /// the single-poster methods append to the path.
        /// </summary>
        public void DownloadAllPosterData(Action<Dictionary<string, PosterData>> callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((idToken) =>
            {
                DatabaseAPI.GetObject<Dictionary<string, PosterData>>("spacedata/posterdata", idToken, callback, fallback);
            }, fallback);
        }

        /// <summary>
        /// posterID is concatenated as given; for example, "p1" gives spacedata/posterdata/p1.
        /// </summary>
        public void DownloadThisPosterData(string posterID, Action<PosterData> callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((idToken) =>
            {
                DatabaseAPI.GetObject<PosterData>("spacedata/posterdata/" + posterID, idToken, callback, fallback);
            }, fallback);
        }

        public void SetThisPosterData(string posterID, PosterData data, Action callback, Action<Exception> fallback)
        {
            FirebaseManager.Instance.tokenManager.GetIdToken((idToken) =>
            {
                DatabaseAPI.PutObject("spacedata/posterdata/" + posterID, idToken, data, callback, fallback);
            }, fallback);
        }
    }
}
