/*
 * Runs the in-room HUD and the exit flow for networked or single-player sessions. Start shows
 * first-run help after a countdown and picks the observer label or the talk hint from the remote
 * config flag and AppManager's single-player mode. It also starts an idle timer, which Update
 * restarts on any key or left click. Every leave, from the back button, the idle timer or a lost
 * room, goes through BackClicked. Single-player loads the staging scene after two seconds;
 * networked play hands off to AgoraVoiceHelper.OnBackClicked or calls AgoraOut directly, and the
 * Photon leave ends in OnConnectedToMaster loading the staging scene because isLeaving is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using CodeStage.AntiCheat.Storage;
using TMPro;
using UnityEngine.UI;
using Unity.RemoteConfig;

public class EnvUIHelper : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// BackClicked hides these objects as leaving begins; null entries are skipped.
    /// </summary>
    public List<GameObject> disableOnBack = new List<GameObject>();

    /// <summary>
    /// Set in Awake to the last instance that woke, and cleared in OnDestroy.
    /// </summary>
    public static EnvUIHelper instance;

    [Header("help")]
    public GameObject helpContent;
    public GameObject helpMenu;
    public GameObject helpButton;

    bool helpShown;

    public GameObject talkHelpContent;

    public AudioSource backgroundAudioSource;

    public bool alwaysMuteAudio;
        
    /// <summary>
    /// Set by BackClicked and DisconnectPhoton; OnConnectedToMaster changes scene only while it is
    /// true, so a return to master while staying does not navigate away.
    /// </summary>
    bool isLeaving;

    bool punOKTOGO;
    bool chatOKTOGO;
    bool agoraOKTOGO;

    /// <summary>
    /// ObscuredPrefs key recording that first-run help was shown; an empty value turns automatic
    /// help off.
    /// </summary>
    public string helpFlag = "campusHelpShown";

    private void Awake() {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
        backgroundAudioSource = null;
        disableOnBack = null;
    }

    bool isChecking;
    
    /// <summary>
    /// Idle timer: waits the remote-config number of minutes in real time, then leaves unless a
    /// GARRANEXMasterEnforcer instance exists. Update restarts it on input, so it fires only after
    /// a full period with no key or left click.
    /// </summary>
    IEnumerator KickMeOutMaybe()
    {
        // A missing key gives 0, which falls under the minimum below; e.g. 3 becomes 20 minutes
        // (1200 s), while 30 stays and waits 1800 s.
        int timeBeforeKickOut = ConfigManager.appConfig.GetInt("KickoutTimeMinutes", 0);

        // just because we're only getting minutes
        if (timeBeforeKickOut < 5)
        {
            timeBeforeKickOut = 20;
        }

        yield return new WaitForSecondsRealtime(timeBeforeKickOut * 60);

        // With the enforcer present, the coroutine ends without leaving and only shows a toast.
        if (GARRANEXMasterEnforcer.instance != null)
        {
            ToastManager.instance.showToast("GARRANEXMasterEnforcer: Prevented KickMeOutMaybe");
            yield break;
        }

        ToastManager.instance.ShowToast("You seem to be asleep. Leaving the environment.");
        // BackClicked runs one real-time second after this toast appears.
        StartCoroutine(BackWithDelay());
    }


    IEnumerator BackWithDelay()
    {
        yield return new WaitForSecondsRealtime(1);
        BackClicked();
    }

    private void Start()
    {
        ActivateTranslucent(false);
        if (alwaysMuteAudio && this.backgroundAudioSource != null)
        {
            this.backgroundAudioSource.volume = 0;
        }
        helpButton.SetActive(true);

        if (!string.IsNullOrEmpty(helpFlag))
        {
            // 0 means help was never shown under this key; ShowHelpWithDelay writes 1 before
            // opening it.
            if (ObscuredPrefs.GetInt(helpFlag, 0) == 0)
            {
                StartCoroutine(ShowHelpWithDelay());
            }
        }

        //off by default
        observerModeLabel.SetActive(false);
        talkHelpContent.SetActive(true);

        // Single player, forced by remote config or chosen in AppManager, swaps the talk hint for
        // the observer label; RefreshObserverMode applies the same test.
        if (ConfigManager.appConfig.GetBool("forceSinglePlayer", false) || AppManager.instance.singlePlayerMode)
        {
            talkHelpContent.SetActive(false);
            observerModeLabel.SetActive(true);
        }

        // Started by name so the string-based StopCoroutine calls in Update, BackClicked and
        // OnJoinedRoom can stop it.
        StartCoroutine("KickMeOutMaybe");
        // The empty-room watchdog only runs in networked play.
        if (!(ConfigManager.appConfig.GetBool("forceSinglePlayer", false) || AppManager.instance.singlePlayerMode))
            StartCoroutine("LeaveIfNullRoom");

    }

    /// <summary>
    /// Resets to the networked labels, then applies the same single-player test as Start, so it can
    /// be called again whenever that state changes.
    /// </summary>
    public void RefreshObserverMode()
    {
        talkHelpContent.SetActive(true);
        observerModeLabel.SetActive(false);

        if (ConfigManager.appConfig.GetBool("forceSinglePlayer", false) || AppManager.instance.singlePlayerMode)
        {
            talkHelpContent.SetActive(false);
            observerModeLabel.SetActive(true);
        }
    }

    /// <summary>
    /// True during the countdown; HelpClicked ignores clicks meanwhile.
    /// </summary>
    bool willShowHelp;

    /// <summary>
    /// Toasts 5, 4, 3, 2, 1 one real-time second apart, then saves the flag, opens help and hides
    /// the toast.
    /// </summary>
    IEnumerator ShowHelpWithDelay()
    {
        willShowHelp = true;

        for (int i = 0; i < 5; i++)
        {
            ToastManager.instance.showToast("Showing help tips in " + (5 - i));
            yield return new WaitForSecondsRealtime(1f);
        }

        // Saved before opening, so help is not auto-shown again even if it is closed at once.
        ObscuredPrefs.SetInt(helpFlag,1);
        ShowHelp(true);
        ToastManager.instance.HideToastNow();

        willShowHelp = false;

    }

    public GameObject observerModeLabel;
    void ActivateTranslucent(bool state)
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Escape closes help whether or not it is open.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ShowHelp(false);
        }

        // Any key or left click restarts the idle timer from its full period.
        if (Input.anyKeyDown || Input.GetMouseButtonDown(0))
        {
            StopCoroutine("KickMeOutMaybe");
            StartCoroutine("KickMeOutMaybe");
        }


    }

    /// <summary>
    /// Applies the same GARRANEXSetSendSerializationPeriod(50) call as BackClicked, then
    /// disconnects from Photon.
    /// </summary>
    public void OnApplicationQuit()
    {
        PhotonNetwork.GARRANEXSetSendSerializationPeriod(50);

        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// Shared exit path. The watchdog and idle coroutines are stopped first so neither starts
    /// another leave during this one.
    /// </summary>
    public void BackClicked()
    {
        AppManager.instance.autoTest = false;

        StopCoroutine("LeaveIfNullRoom");
        StopCoroutine("KickMeOutMaybe");
        if (PlayerAnimationManager.instance)
        {
            PlayerAnimationManager.instance.BackClicked();
        }
        foreach(var objectToDisable in disableOnBack)
        {
            if (objectToDisable != null)
                objectToDisable.SetActive(false);
        }
        LoadingIndicator.instance.ShowLoadingIndicator(true, "Leaving...");

        punOKTOGO = false;
        chatOKTOGO = false;
        agoraOKTOGO = false;

        // Must be set before any disconnect so OnConnectedToMaster loads the staging scene.
        isLeaving = true;

        // Its from the agora helper that are also controlling chat
        if (ConfigManager.appConfig.GetBool("forceSinglePlayer", false) || AppManager.instance.singlePlayerMode)
        {
            // No Photon room to leave, so the staging scene loads after two real-time seconds.
            StartCoroutine(LeaveInABit());
        }
        else
        {
            PhotonNetwork.GARRANEXSetSendSerializationPeriod(50);
            // If a voice helper exists, its OnBackClicked takes over; otherwise AgoraOut starts
            // the Photon leave here.
            if (AgoraVoiceHelper.instance)
            {
                AgoraVoiceHelper.instance.OnBackClicked();
            }
            else
            {
                AgoraOut();
            }
        }
    }

    IEnumerator LeaveInABit(int timeToLeave = 2)
    {
        yield return new WaitForSecondsRealtime(timeToLeave);
        SceneManager.LoadScene("StagingScene");
    }

    /// <summary>
    /// Started by the watchdog when no room is found; shows a toast, then runs the normal exit
    /// after the delay.
    /// </summary>
    IEnumerator ClickBackInABit(int timeToLeave = 5)
    {
        yield return new WaitForSecondsRealtime(timeToLeave);
        ToastManager.instance.showToast("Something went wrong. Heading back to base.");
        BackClicked();
    }

    /// <summary>
    /// Photon calls this on returning to the master server, e.g. after LeaveRoom. The watchdog
    /// stops since no room exists now, and the scene changes only while leaving.
    /// </summary>
    public override void OnConnectedToMaster(){
        StopCoroutine("LeaveIfNullRoom");

        if (isLeaving)
        {
            SceneManager.LoadScene("StagingScene");
        }
    }
    /// <summary>
    /// Ignored during the countdown; closes help when it is open, otherwise opens the tips directly
    /// if showHelpTipsOnly is set, or the help menu if not.
    /// </summary>
    public void HelpClicked()
    {
        if (willShowHelp)
        {
            return;
        }
        if (helpContent.activeInHierarchy)
        {
            helpContent.SetActive(false);
            return;
        }
        if (showHelpTipsOnly)
        {
            helpContent.SetActive(true);
            return;
        }
        helpMenu.SetActive(true);
    }
    
    public void ShowHelp(bool state)
    {
        ActivateTranslucent(state);
        helpShown = state;
        helpContent.SetActive(state);
    }

    /// <summary>
    /// Marks voice shutdown as done and starts the Photon leave.
    /// </summary>
    public void AgoraOut()
    {
        agoraOKTOGO = true;

        DisconnectPhoton();
    }

    public void ChatOut()
    {
        chatOKTOGO = true;
    }

    /// <summary>
    /// LeaveRoom(false) leaves without staying as an inactive player; the scene change then comes
    /// from OnConnectedToMaster. With no room, the staging scene loads at once.
    /// </summary>
    void DisconnectPhoton()
    {
        isLeaving = true;
        if ((PhotonNetwork.CurrentRoom != null))
        {
            PhotonNetwork.LeaveRoom(false);
        }
        else
        {
            SceneManager.LoadScene("StagingScene");
        }
    }

    public bool showHelpTipsOnly;

    /// <summary>
    /// Restarts both timers on joining, so the idle period and the watchdog count from the join.
    /// </summary>
    public override void OnJoinedRoom()
    {
        StopCoroutine("KickMeOutMaybe");
        StopCoroutine("LeaveIfNullRoom");
        StartCoroutine("KickMeOutMaybe");
        StartCoroutine("LeaveIfNullRoom");
    }

    /// <summary>
    /// Checks every 5 real-time seconds. Each check that finds no room starts a 5-second
    /// ClickBackInABit, so the first exit comes about 10 seconds after the room is lost.
    /// </summary>
    IEnumerator LeaveIfNullRoom()
    {
        while(true)
        {
            yield return new WaitForSecondsRealtime(5);
            if ((PhotonNetwork.CurrentRoom == null))
            {
                StartCoroutine(ClickBackInABit(5));
            }
        }
    }
}
