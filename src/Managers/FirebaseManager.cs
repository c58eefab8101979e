/*
 * Keeps one persistent FirebaseManager that exposes the token, user info and space data managers
 * to other code through two static fields, which Awake sets together. The first instance survives
 * scene loads, and any later copy destroys its own GameObject.
 */
using APIs;
using Serializables;
using UnityEngine;

namespace Managers
{
    public class FirebaseManager : MonoBehaviour
    {
        public static FirebaseManager Instance;
        public static FirebaseManager instance;

        public TokenManager tokenManager;
        public UserInfoManager userInfoManager;
        public SpaceDataManager spaceDataManager;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                instance = this;
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }
            DontDestroyOnLoad(gameObject);
        }
        private void OnDestroy()
        {
            // Only the lower-case field is cleared here; Instance keeps its reference.
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
