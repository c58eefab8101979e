using System.Collections;
using UnityEngine;
using Photon.Pun;
using agora_gaming_rtc;
using Serializables;
using Managers;
using UnityEngine.Android;
using Unity.RemoteConfig;

public class BroadcastVoiceHelper : MonoBehaviour
{
    public static BroadcastVoiceHelper instance;
    private IRtcEngine mRtcEngine;
    private IAudioEffectManager audioEffectManager;
    private string channelPrefix;
    private uint myUID;
    private AgTokenResponse myToken;
    private bool isBroadcaster;
    private int actorNumOffset = 100;
    public bool startAsBroadcaster;

    [Header("UI References")]
    public GameObject PTT_Spinner;
    public GameObject MuteOthers_Spinner;
    public GameObject PTTButtonObj;
    public GameObject MuteOthersButtonObj;

    private void Awake()
    {
        instance = this;

        if (ConfigManager.appConfig.GetBool("forceSinglePlayer") || AppManager.instance.singlePlayerMode || AppManager.instance.noVoice)
        {
            Destroy(this);
            return;
        }
    }

    private void OnDestroy()
    {
        instance = null;
        ShutDownEngine();
        audioEffectManager = null;
        mRtcEngine = null;
        myToken = null;
        PTT_Spinner = null;
        MuteOthers_Spinner = null;
        PTTButtonObj = null;
        MuteOthersButtonObj = null;
    }

    void ActivateSpinners()
    {
        if (MuteOthers_Spinner)
        {
            MuteOthers_Spinner.SetActive(true);
        }
        if (PTT_Spinner)
        {
            PTT_Spinner.SetActive(true);
        }
        if (MuteOthersButtonObj)
        {
            MuteOthersButtonObj.SetActive(false);
        }
        if (PTTButtonObj)
        {
            PTTButtonObj.SetActive(false);
        }
    }

    public void DeactivateSpinners()
    {
        if (MuteOthers_Spinner)
        {
            MuteOthers_Spinner.SetActive(false);
        }
        if (PTT_Spinner)
        {
            PTT_Spinner.SetActive(false);
        }
        if (MuteOthersButtonObj)
        {
            MuteOthersButtonObj.SetActive(true);
        }
        if (PTTButtonObj)
        {
            PTTButtonObj.SetActive(false);
            if (isBroadcaster)
            {
                PTTButtonObj.SetActive(true);
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        PTTButtonObj.SetActive(false);
        channelPrefix = PhotonNetwork.CurrentRoom.Name;
        myUID = (uint)PhotonNetwork.LocalPlayer.ActorNumber + (uint)actorNumOffset; // offsetting uid to avoid collisions with AgChat

        // request permission
#if UNITY_ANDROID
        if (!Permission.HasUserAuthorizedPermission(Permission.Microphone))
        {
            Permission.RequestUserPermission(Permission.Microphone);
        }
#endif

        ActivateSpinners();
        StartCoroutine(StartWithDelay());
    }

    IEnumerator StartWithDelay()
    {
        // init agora engine
        RtcEngineConfig cfg = new RtcEngineConfig("YOUR_AGORA_APP_ID", AREA_CODE.AREA_CODE_NA);
        mRtcEngine = IRtcEngine.GetEngine(cfg);
        audioEffectManager = mRtcEngine.GetAudioEffectManager();
        audioEffectManager.SetVoiceOnlyMode(true); // Set Voice Only mode
        mRtcEngine.SetAudioProfile(AUDIO_PROFILE_TYPE.AUDIO_PROFILE_SPEECH_STANDARD, AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_CHATROOM_ENTERTAINMENT);
        mRtcEngine.SetLogFilter(LOG_FILTER.OFF);
        mRtcEngine.SetChannelProfile(CHANNEL_PROFILE.CHANNEL_PROFILE_LIVE_BROADCASTING);
        mRtcEngine.OnJoinChannelSuccess += onJoinChannelHandler;
        mRtcEngine.OnLeaveChannel += onLeaveChannelHandler;
        mRtcEngine.OnConnectionStateChanged += onConnectionStateChanged;
        mRtcEngine.OnConnectionLost += onConnectionLostHandler;
        mRtcEngine.OnClientRoleChanged += onClientRoleChanged;

        if (startAsBroadcaster)
        {
            mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
        }
        else
        {
            mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
        }

        // ready to go, let's try to find the server token
        GetValidToken(channelPrefix);

        yield return new WaitForSecondsRealtime(1);
    }

    void onConnectionLostHandler()
    {
        ToastManager.instance.ShowToast("Oh oh. Voice connection lost.");
    }

    void onConnectionStateChanged(CONNECTION_STATE_TYPE type, CONNECTION_CHANGED_REASON_TYPE reason)
    {
        if (type == CONNECTION_STATE_TYPE.CONNECTION_STATE_RECONNECTING && reason == CONNECTION_CHANGED_REASON_TYPE.CONNECTION_CHANGED_INTERRUPTED)
        {
            ToastManager.instance.showToast("Voice connection interrputed. Reconnecting...");
        }
        else if (type == CONNECTION_STATE_TYPE.CONNECTION_STATE_FAILED && reason == CONNECTION_CHANGED_REASON_TYPE.CONNECTION_CHANGED_JOIN_FAILED)
        {
            ToastManager.instance.showToast("Voice connection failed. Please re-enter the space");
        }
        else if (type == CONNECTION_STATE_TYPE.CONNECTION_STATE_CONNECTED)
        {
        }
    }

    void onJoinChannelHandler(string channelName, uint uid, int elapsed)
    {
        // mute the mic first
        SetMuteState(true);

        if (startAsBroadcaster)
        {
            mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
        }
        else
        {
            mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
        }

        DeactivateSpinners();
    }

    void onLeaveChannelHandler(RtcStats stats)
    {
    }

    private void onClientRoleChanged(CLIENT_ROLE_TYPE oldRole, CLIENT_ROLE_TYPE newRole)
    {
        if (newRole == CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE)
        {
            PTTButtonObj.SetActive(false);
            // mute mic
            PTTScript.instance.Mute();
        }
        else
        {
            isBroadcaster = true;
            PTTButtonObj.SetActive(true); // activate PTT button
            ToastManager.instance.showToast("Hold space to broadcast your voice!");
            // mute mic
            PTTScript.instance.Mute();
        }
    }

    void JoinAfterValidToken(string channelName)
    {
        mRtcEngine.JoinChannelByKey(myToken.token, channelName, "", myUID);
    }

    void GetValidToken(string channelName)
    {
        if (myToken != null)
        {
            if (Time.time + 300f < myToken.expiresAt)
            {
                JoinAfterValidToken(channelName);
                return;
            }
        }

        FirebaseManager.instance.tokenManager.GetAgToken(
            myUID.ToString(),
            channelName,
            (response) =>
            {
                response.expiresAt = Time.time + response.expiresIn;
                myToken = response;
                JoinAfterValidToken(channelName);
            },
            (error) =>
            {
                GARRANEXDebug.Log(error);
                ToastManager.instance.ShowToast(error.Message);
            }
        );
    }

    public void ChangeToBroadcaster()
    {
        mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
    }

    public void ChangeToAudience()
    {
        mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
    }

    public void ShutDownEngine()
    {
        if (mRtcEngine != null)
        {
            mRtcEngine.LeaveChannel();
        }
        IRtcEngine.Destroy();
    }

    // ----------- Lifecycle ------------

    void OnApplicationQuit()
    {
        ShutDownEngine();
    }

    public void SetMuteState(bool state)
    {
        if (mRtcEngine != null)
        {
            mRtcEngine.MuteLocalAudioStream(state);
        }
    }

    public void MuteAllRemoteAudio(bool silent = false)
    {
        if (mRtcEngine.MuteAllRemoteAudioStreams(true) == 0 && !silent)
        {
            ToastManager.instance.showToast("Muting other voices");
        }
    }

    public void UnmuteAllRemoteAudio(bool silent = false)
    {
        if(mRtcEngine.MuteAllRemoteAudioStreams(false) == 0 && !silent)
        {
            ToastManager.instance.showToast("Unmuting other voices");
        }
    }
}
