/*
 * Drives the sign-in screen. On start it requests remote config. SignIn checks the entered
 * invitation key, then either skips straight to user details or asks the token manager to exchange
 * the key for a refresh token. A success loads the local user info and opens the staging scene,
 * while a failure is routed by matching text inside the error message. PromptContactUsEmail reads
 * a contact address from remote config, copies it to the clipboard and opens a mail draft.
 */
using APIs;
using Managers;
using Serializables;
using System;
using TMPro;
using Unity.RemoteConfig;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Handlers
{

    public class SigninSceneHandler : MonoBehaviour
    {
        /// <summary>
        /// Invitation key input; SignIn writes the trimmed text back into it, so later reads see
        /// the cleaned key.
        /// </summary>
        public TMP_InputField keyIF;


        void Start()
        {
            // PromptContactUsEmail later reads contactUsEmail from ConfigManager.appConfig and
            // shows a toast instead if that value comes back empty.
            RemoteConfigManager.instance.FetchRemoteConfig();
        }

        public void SignIn()
        {
            // Writing the trimmed value back means the check, both callbacks and lastInputtedKey
            // all use the same key; for example "  ab12 " becomes "ab12".
            keyIF.text = keyIF.text.Trim();
            if (String.IsNullOrEmpty(keyIF.text.Trim()))
            {
                ToastManager.instance.ShowToast("Enter a valid invitation key");
                return;
            }
            // With skipAuth set, any non-empty key opens UserDetailsScene with no token request
            // and no loading indicator.
            if (AppManager.instance.skipAuth)
            {
                SceneManager.LoadScene("UserDetailsScene");
                return;
            }

            LoadingIndicator.instance.ShowLoadingIndicator(true, true);


            GARRANEXDebug.LogError("will call update ref token sign in ");
            FirebaseManager.instance.tokenManager.UpdateRefreshTokenFromKey(keyIF.text, () =>
            {
                GARRANEXDebug.LogError("success update ref token ");
                // If the token step succeeds but user info cannot be loaded, the refresh token is
                // disposed and SignInScene is loaded, so the user starts over.
                FirebaseManager.instance.userInfoManager.GetLocalUserInfo((UserInfo userInfo) =>
                {
                    ToastManager.instance.ShowToast("Welcome back!");
                    GARRANEXDebug.Log("Refresh token retrieved successfully");
                    SceneManager.LoadScene("StagingScene");
                }, (Exception error) =>
                {
                    ToastManager.instance.ShowToast("Please sign in. Error: " + error.Message);
                    GARRANEXDebug.Log("Error getting user info after sign in success");
                    FirebaseManager.instance.tokenManager.DisposeRefreshToken();
                    SceneManager.LoadScene("SignInScene");
                });
            }, (Exception error,bool block) =>
            {
                // The error branch is chosen by substring. A message containing "4:" opens user
                // details and stores the key, and one containing "7:" only hides the indicator.
                // Any other message is logged and shown as a toast, and the scene is reloaded when
                // the message contains "401".
                if (error.Message.Contains("4:"))
                {
                    ToastManager.instance.ShowToast("Welcome!");
                    SceneManager.LoadScene("UserDetailsScene");
                    AuthAPI.lastInputtedKey = keyIF.text;
                    GARRANEXDebug.Log("Going to user details scene");
                    return;
                }
                else if (error.Message.Contains("7:"))
                {
                    ToastManager.instance.ShowToast("Signed in but I shouldn't be here");
                    LoadingIndicator.instance.ShowLoadingIndicator(false, true);
                    return;
                }
                else
                {
                    GARRANEXDebug.Log(error);
                    ToastManager.instance.ShowToast(error.Message);
                    if (error.Message.Contains("401"))
                    {
                        SceneManager.LoadScene("SigninScene");

                    }
                }
                // Only the last branch reaches this line; the other two return before it.
                LoadingIndicator.instance.ShowLoadingIndicator(false, true);
            });
            // Set after the token request is issued, independent of which callback later runs.
            AuthAPI.lastInputtedKey = keyIF.text;
        }

        public void PromptContactUsEmail()
        {
            const string fallback = "";
            // With an empty fallback, a missing key and an empty value both take the toast path
            // below.
            string contactUsInfo = ConfigManager.appConfig.GetString("contactUsEmail", fallback);
            if (String.IsNullOrEmpty(contactUsInfo))
            {
                GARRANEXDebug.LogError("Something went wrong with contact us email");
                ToastManager.instance.showToast("Something went wrong. Reach us at info@contact.example");
                return;
            }

            // SelectAll followed by Copy on a TextEditor puts the address on the system clipboard.
            TextEditor editor = new TextEditor();
            editor.text = contactUsInfo;
            editor.SelectAll();
            editor.Copy();
            ToastManager.instance.showToast("Email address copied to clipboard");
            Application.OpenURL("mailto:" + contactUsInfo + "?subject=Hello");
        }
    }
}
