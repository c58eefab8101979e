/*
 * Compares the build's version number with a remote config value. When the remote value is higher,
 * it shows an update overlay whose download button opens a URL and quits three seconds later. A
 * single instance persists across scenes. SetUpdateOverlayFromRemote returns true only when the
 * overlay opened.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.RemoteConfig;

public class UpdateAvailableHelper : MonoBehaviour
{
    public string urlForButton = "https://www.google.com/";

    public static UpdateAvailableHelper instance = null;

    public GameObject exitButton;
    public GameObject updateContent;

    public static int thisAppVersionNum = 210203;

    void Awake()
    {
        if (instance == null) {
            instance = this;
        }
        else if (instance != this) {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Left Shift plus Left Alt plus V shows the built-in version number as a toast.
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.V))
        {
            ToastManager.instance.showToast("Version: " + thisAppVersionNum);
        }
    }

    /// <summary>
    /// If the appVersionNum key is missing, its default is 0, which never exceeds a positive build
    /// number, so no overlay appears.
    /// </summary>
    public bool SetUpdateOverlayFromRemote()
    {
        //if newer than the app version, show popup
        if (thisAppVersionNum < Mathf.Round(ConfigManager.appConfig.GetInt("appVersionNum", 0)))
        {
            // Only macOS and Windows standalone players replace urlForButton, and only with a
            // non-empty remote value. Other platforms keep the Inspector value.
            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                if (!string.IsNullOrEmpty(ConfigManager.appConfig.GetString("macOSDownloadURL", "")))
                {
                    urlForButton = ConfigManager.appConfig.GetString("macOSDownloadURL", "");
				}
            }
			else if (Application.platform == RuntimePlatform.WindowsPlayer)
			{
				if (!string.IsNullOrEmpty(ConfigManager.appConfig.GetString("windowsDownloadURL", "")))
				{
					urlForButton = ConfigManager.appConfig.GetString("windowsDownloadURL", "");
				}
			}

			ShowUpdateOverlay();
            return true;
        }

        return false;
    }

    void ShowUpdateOverlay()
	{
        //check if updates are forced
        if (ConfigManager.appConfig.GetBool("forceUpdates", false))
        {
            // With forceUpdates on, the exit button is hidden, leaving the download button as the
            // only action.
            exitButton.SetActive(false);
		}

        updateContent.SetActive(true);
    }

    public void DownloadButtonClicked()
	{
        Application.OpenURL(urlForButton);
        // Quitting waits three unscaled seconds after the URL is handed off.
        StartCoroutine(QuitWithDelay());
    }

    IEnumerator QuitWithDelay()
	{
        yield return new WaitForSecondsRealtime(3);
        Application.Quit();
    }
}
