using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.Storage;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PasswordSceneHandler : MonoBehaviour
{
    public TMP_InputField passwordIF;

    string staffPassword;
    string studentPassword;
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
        if (string.IsNullOrEmpty(passwordIF.text.Trim()))
        {
            ToastManager.instance.ShowToast("Enter a valid password");
            return;
        }

        var PW = passwordIF.text.Trim();

        staffPassword = Unity.RemoteConfig.ConfigManager.appConfig.GetString("staffPW");
        studentPassword = Unity.RemoteConfig.ConfigManager.appConfig.GetString("studentPW");

        if (string.IsNullOrEmpty(staffPassword) && string.IsNullOrEmpty(studentPassword))
        {
            ToastManager.instance.showToast("Something went wrong. Please contact us");
            return;
        }

        if (!string.IsNullOrEmpty(staffPassword) && PW.Equals(staffPassword))
        {
            ObscuredPrefs.SetString("lastPW", PW);
            SceneManager.LoadScene("UserDetailsScene");
            return;
        }

        if (!string.IsNullOrEmpty(studentPassword) && PW.Equals(studentPassword))
        {
            ObscuredPrefs.SetString("lastPW", PW);
            SceneManager.LoadScene("UserDetailsScene");
            return;
        }

        // invalid pw
        invalidCount++;
        ToastManager.instance.showToast("Please enter a valid password. " + (3-invalidCount).ToString() + " tries left.");
        if (invalidCount >= 3)
        {
            ToastManager.instance.showToast("Too many incorrect attempts. Shutting down.");
            StartCoroutine(QuitWithDelay());
        }
    }

    IEnumerator QuitWithDelay()
    {
        yield return new WaitForSecondsRealtime(3f);

        Application.Quit();
    }

}
