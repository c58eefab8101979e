/*
 * Keeps one persistent instance that applies the saved HD choice and screen mode at startup, then
 * polls once a second for mode changes made by the user. Every size is a fraction of a native
 * resolution taken in Awake. The mode and the HD flag persist through ObscuredPrefs under
 * "savedModeString" and "HDOn".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.Storage;

public class ResolutionManager : MonoBehaviour
{
    Resolution nativeResolution;
    /// <summary>
    /// This scale is used for full-screen-window mode and for any switch into a full-screen mode;
    /// for example, 1920x1080 becomes 1728x972.
    /// </summary>
    private float resFactor = 0.9f;

    public static ResolutionManager instance;

    /// <summary>
    /// Holds the last mode applied or seen, and the polling loop compares the live mode against it.
    /// </summary>
    FullScreenMode savedFullScreenMode;
    private string savedModeString;

    void Awake() {

        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);

        // The last entry of Screen.resolutions is treated as native, and every size below scales
        // from it.
        nativeResolution = Screen.resolutions[Screen.resolutions.Length - 1];
    }

    public void HDOff() {
        ObscuredPrefs.SetBool("HDOn", false);
        QualitySettings.SetQualityLevel(2, true);
        savedFullScreenMode = FullScreenMode.Windowed;
        // The int cast truncates the half size, so 1920x1080 becomes 960x540.
        Screen.SetResolution((int)(nativeResolution.width * 0.5f), (int)(nativeResolution.height * 0.5f), FullScreenMode.Windowed);
        ObscuredPrefs.SetString("savedModeString", savedFullScreenMode.ToString());
        FPSManager.instance.SetFPS(0, 30);
    }

    public void HDOn() {
        ObscuredPrefs.SetBool("HDOn", true);
        // Selects the highest index in the quality list.
        QualitySettings.SetQualityLevel(QualitySettings.names.Length-1, true);
        FPSManager.instance.NormalFPSMode();
    }

    // Start is called before the first frame update
    void Start()
    {
        // A missing key counts as on.
        if (ObscuredPrefs.GetBool("HDOn", true)){
            HDOn();
        } else {
            HDOff();
        }
        

        if (ObscuredPrefs.HasKey("savedModeString")) {
            savedModeString = ObscuredPrefs.GetString("savedModeString");
        } else {
            savedModeString = FullScreenMode.Windowed.ToString();
        }

        // Windowed, maximized and exclusive modes use 0.85 of native, so 1920x1080 becomes
        // 1632x918. These calls run after HDOff's half-size call and set the size again. A string
        // matching none of the branches applies no size here.
        if (savedModeString == FullScreenMode.Windowed.ToString()) {
            Screen.SetResolution((int)(nativeResolution.width * 0.85f), (int)(nativeResolution.height * 0.85f), FullScreenMode.Windowed);
            savedFullScreenMode = FullScreenMode.Windowed;
        } else if (savedModeString == FullScreenMode.MaximizedWindow.ToString()) {
            Screen.SetResolution((int)(nativeResolution.width * 0.85f), (int)(nativeResolution.height * 0.85f), FullScreenMode.MaximizedWindow);
            savedFullScreenMode = FullScreenMode.MaximizedWindow;
        } else if (savedModeString == FullScreenMode.ExclusiveFullScreen.ToString()) {
            Screen.SetResolution((int)(nativeResolution.width * 0.85f), (int)(nativeResolution.height * 0.85f), FullScreenMode.ExclusiveFullScreen);
            savedFullScreenMode = FullScreenMode.ExclusiveFullScreen;
        } else if (savedModeString == FullScreenMode.FullScreenWindow.ToString()) {
            Screen.SetResolution((int)(nativeResolution.width * resFactor), (int)(nativeResolution.height * resFactor), FullScreenMode.FullScreenWindow);
            savedFullScreenMode = FullScreenMode.FullScreenWindow;
        }

        // Auto test runs override everything above, last of all, with a small 0.2 window:
        // 1920x1080 becomes 384x216.
        if (AppManager.instance.autoTest) {
            HDOff();
            Screen.SetResolution((int)(nativeResolution.width * 0.2f), (int)(nativeResolution.height * 0.2f), FullScreenMode.Windowed);
            savedFullScreenMode = FullScreenMode.Windowed;
        }

        StartCoroutine(CheckFullScreenModeChange());
    }

    IEnumerator CheckFullScreenModeChange () {

        while(true) {
            yield return new WaitForSecondsRealtime(1); 
            if (Screen.fullScreenMode != savedFullScreenMode) {
                // Only a switch into a full-screen-type mode resizes; going back to windowed just
                // records the new mode. Either way the mode is saved, so the next launch restores
                // it.
                if (Screen.fullScreenMode == FullScreenMode.MaximizedWindow ||
                    Screen.fullScreenMode == FullScreenMode.FullScreenWindow ||
                    Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen) 
                {
                    ToastManager.instance.showToast("Optimizing resolution for full screen mode ");
                    Screen.SetResolution((int)(nativeResolution.width * resFactor), (int)(nativeResolution.height * resFactor), Screen.fullScreenMode);
                } 
                savedFullScreenMode = Screen.fullScreenMode;
                ObscuredPrefs.SetString("savedModeString", savedFullScreenMode.ToString());
            }
        }
        

    }
}
