/*
 * Runs the launch sequence as a chain of callbacks: online check, then remote config with one
 * retry, then the update check, access flag and UDP port choice, then the avatar CSV, then auth
 * routing to a target scene. Each step calls SetFillTarget, which restarts a lerp from the bar's
 * current fill toward the new target. Update advances that lerp and loads targetScene once a lerp
 * toward 1 has finished. Proceed only queues the scene, so loading always waits for the bar
 * animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using Managers;
using Crosstales.OnlineCheck;
using Unity.RemoteConfig;
using CodeStage.AntiCheat.Storage;
using Photon.Pun;

public class LaunchSceneHelper : MonoBehaviour
{
    [SerializeField]
    Image progressFillImage;

    [SerializeField]
    public TextMeshProUGUI progressText;

    /// <summary>
    /// t is the lerp parameter; any value above 1 means idle, which is why it starts at 2.
    /// </summary>
    float fillTarget, currentFill;
    float fillSpeed = 2f;
    float t = 2f;

    string targetScene;

    bool retriedConfig = false;

    void Start() {
        Initialize();
    }

    #region Progress Fill Helpers

    void Initialize() {
        CheckInternetConnection();

        // Update progress const
        progressFillImage.fillAmount = 0;
        progressText.text = "";
        t = 2f;
    }

    /// <summary>
    /// Starts a new lerp from the bar's current fill. For example, with the bar at 0.3 and a target
    /// of 0.6, t = 0.5 shows 0.45.
    /// </summary>
    void SetFillTarget(float val) {
        t = 0;
        currentFill = progressFillImage.fillAmount;
        fillTarget = val;
    }

    #endregion

    #region Steps

    void CheckInternetConnection() {
        // check internet connection
        SetFillTarget(0.1f);
        progressText.text = "Checking internet connection...";
        // The handler is removed only on a connected result; until then it stays subscribed.
        OnlineCheck.Instance.OnOnlineCheckComplete += OnOnlineCheckComplete;
        OnlineCheck.Instance.Refresh();
    }

    void OnOnlineCheckComplete(bool isConnected, UnityEngine.NetworkReachability networkReachability) {

        // A result of not connected does nothing, so the sequence waits for a later successful
        // check.
        if (isConnected) {
            OnlineCheck.Instance.OnOnlineCheckComplete -= OnOnlineCheckComplete;
            // check config
            FetchRemoteConfig();
        }

    }

    /// <summary>
    /// On a retry the previous status text is kept; only the bar target is reset.
    /// </summary>
    void FetchRemoteConfig(bool isRetry = false) {
        if (!isRetry) {
            progressText.text = "Fetching remote config...";
        }
        SetFillTarget(0.3f);
        RemoteConfigManager.instance.FetchRemoteConfig(OnRemoteConfigResponse);
    }

    void OnRemoteConfigResponse(bool state) {
        if (state) {
            // Launch game
            if (CheckForUpdates()) {
                progressText.text = "Please update the app.";
                return;
            }

            if (HasVIPAccess()) {
                LoadAvatarData();

                return;
            }

            // 2. Check if access allowed
            if (!ConfigManager.appConfig.GetBool("accessEnabled", false)) {
                progressText.text = "Connection failed. Please try again.";
                ToastManager.instance.ShowToast(ConfigManager.appConfig.GetString("accessDeniedMessage", "Error. Please restart me."));
                return;
            }

            // 3. Check for alt ports
            if (ConfigManager.appConfig.GetBool("altPorts", false)) {
                Debug.Log("Using alternative ports");
                PhotonNetwork.UseAlternativeUdpPorts = true;
            } else {
                Debug.Log("Using standard ports");
                PhotonNetwork.UseAlternativeUdpPorts = false;
            }

            LoadAvatarData();
        } else if (!retriedConfig) {
            retriedConfig = true;
            FetchRemoteConfig(true);
        } else {
            progressText.text = "Connection failed. Please try again.";
        }
    }

    // Returns true if it should reject entry
    bool CheckForUpdates() {
        return UpdateAvailableHelper.instance.SetUpdateOverlayFromRemote();
    }

    // Checks if user has VIP flags
    bool HasVIPAccess() {
        return false;
    }

    /// <summary>
    /// Resources must contain a TextAsset named AvatarList, or the cast yields null and the .text
    /// access throws.
    /// </summary>
    void LoadAvatarData() {
        progressText.text = "Preparing avatars...";
        SetFillTarget(0.6f);
        Object refCSVFile = Resources.Load("AvatarList");
        CSVParser.ParseCSV((refCSVFile as TextAsset).text, OnAvatarCSVParsed);
    }

    void OnAvatarCSVParsed(List<List<string>> avatarList) {
        // Populate our avatar names array
        foreach (List<string> row in avatarList) {
            // Each parsed row must have at least one cell; its first cell is added to the static
            // avatar name list.
            AppManager.avatarNames.Add(row[0]);
        }
        
        // Routing: skipAuth goes to StagingScene; passwordAuth goes to RecommendedSpecs without a
        // saved lastPW and to PasswordScene with one; otherwise the user sees RecommendedSpecs
        // until shownRecoSpecs exists, then the token check.
        if (AppManager.instance.skipAuth) {
            ToastManager.instance.ShowToast("Skipping Auth!");
            FirebaseManager.instance.tokenManager.DisposeRefreshToken();
            Proceed("StagingScene");
        } else if (AppManager.instance.passwordAuth) {
            // check if prev user logged in with password
            FirebaseManager.instance.tokenManager.DisposeRefreshToken();
            if (!ObscuredPrefs.HasKey("lastPW"))
            {
                Proceed("RecommendedSpecs");
            }
            else
            {
                Proceed("PasswordScene");
            }
        } else {
            // heading to default SignInScene
            // check if user has entered the specs menu before
            if (!ObscuredPrefs.HasKey("shownRecoSpecs")) {
                Proceed("RecommendedSpecs");
                return;
            }

            // Weve entered rec specs and finished logging in, continue
            CheckRefreshToken();
        }
    }

    void CheckRefreshToken() {
        progressText.text = "Verifying credentials...";
        SetFillTarget(0.9f);
            if (FirebaseManager.instance.tokenManager.refreshToken == "") {
                // Go to log in scene if refresh token is invalid
                ToastManager.instance.ShowToast("Please sign in");
                Proceed("SignInScene");
            } else {
                // Try to auto login
                FirebaseManager.instance.userInfoManager.GetLocalUserInfo(delegate (Serializables.UserInfo userInfo) {
                    // Success!
                    ToastManager.instance.ShowToast("Welcome back!");
                    Proceed("StagingScene");

                }, delegate (System.Exception error) {
                    // Default to log in screen
                    ToastManager.instance.ShowToast("Please sign in. Error: " + error.Message);
                    FirebaseManager.instance.tokenManager.DisposeRefreshToken();
                    Proceed("SignInScene");

                });
            }
    }

    /// <summary>
    /// Sets the fill target to 1 so that Update triggers the load once the bar animation finishes.
    /// </summary>
    void Proceed(string target) {
        // Queue scene load
        progressText.text = "Launching...";
        targetScene = target;
        SetFillTarget(1f);
    }

    void OnProgressComplete() {
        // Launch into actual scene
        SceneManager.LoadScene(targetScene);
    }

    #endregion

    void Update() {
        if (t <= 1) {
            // fillSpeed 2 makes each fill step last about 0.5 s.
            t += Time.deltaTime * fillSpeed;
        } else {
            // Check for completion
            if (fillTarget >= 1f) {
                OnProgressComplete();
            }
            return;
        }

        progressFillImage.fillAmount = Mathf.Lerp (currentFill, fillTarget, t);
    }
}
