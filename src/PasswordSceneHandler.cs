/*
 * Password gate before the user details scene. On start it fetches remote config and fills the
 * field with the last accepted password kept in ObscuredPrefs. CheckPassword sends the trimmed
 * text to a server function and acts on the returned role, saving the password and loading the
 * next scene on success, and quitting the app after three rejected answers.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.Storage;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PasswordSceneHandler : MonoBehaviour
{
    public TMP_InputField passwordIF;

    int invalidCount = 0;

    void Start()
    {
        RemoteConfigManager.instance.FetchRemoteConfig();

        if (ObscuredPrefs.HasKey("lastPW"))
        {
            passwordIF.SetTextWithoutNotify(ObscuredPrefs.GetString("lastPW", ""));
        }
        
    }


    public void CheckPassword()
    {
        // Whitespace-only input is rejected locally and doesn't count as a failed attempt.
        if (string.IsNullOrEmpty(passwordIF.text.Trim()))
        {
            ToastManager.instance.ShowToast("Enter a valid password");
            return;
        }

        var password = passwordIF.text.Trim();

        // The server checks the password and answers its role: "staff", "visitor", or nothing
        APIs.FunctionsAPI.CallFunction("checkPassword", new Dictionary<string, string> { { "Password", password } }, (string role) =>
        {
            if (role == "staff")
            {
                // Only the staff role sets staffPasswordAccepted; both roles store the password
                // for next time.
                Managers.FirebaseManager.instance.userInfoManager.staffPasswordAccepted = true;
                ObscuredPrefs.SetString("lastPW", password);
                SceneManager.LoadScene("UserDetailsScene");
                return;
            }

            if (role == "visitor")
            {
                ObscuredPrefs.SetString("lastPW", password);
                SceneManager.LoadScene("UserDetailsScene");
                return;
            }

            // invalid pw
            invalidCount++;
            // The count is never reset in this scene: the first rejection says 2 tries left, the
            // third says 0 and starts the 3 s quit.
            ToastManager.instance.showToast("Please enter a valid password. " + (3-invalidCount).ToString() + " tries left.");
            if (invalidCount >= 3)
            {
                ToastManager.instance.showToast("Too many incorrect attempts. Shutting down.");
                StartCoroutine(QuitWithDelay());
            }
        }, (System.Exception error) =>
        {
            // A call error shows a message but does not count as a failed attempt.
            ToastManager.instance.showToast("Something went wrong. Please contact us");
        });
    }

    IEnumerator QuitWithDelay()
    {
        yield return new WaitForSecondsRealtime(3f);

        Application.Quit();
    }

}
