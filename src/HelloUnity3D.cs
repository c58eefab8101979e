using System;
using UnityEngine;
using UnityEngine.UI;
using agora_gaming_rtc;

#if (UNITY_2018_3_OR_NEWER)
using UnityEngine.Android;
#endif

public class HelloUnity3D: MonoBehaviour
{
    // PLEASE KEEP THIS App ID IN SAFE PLACE
    // Get your own App ID at https://dashboard.agora.io/
    [SerializeField]
    private string appId = "YOUR APP ID";

    public InputField mChannelNameInputField;
	public Text mShownMessage;
    public Text versionText;
    public Button joinChannel;
    public Button leaveChannel;
    public Button muteButton;

    // instance of agora engine
    private IRtcEngine mRtcEngine;
    private bool isMuted = false;

    // Use this for initialization
    void Awake()
	{
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 30;
        muteButton.enabled = false;
	}

	void Start () {
        // ask for permission on Android
        if (!Permission.HasUserAuthorizedPermission(Permission.Microphone))
        {
            Permission.RequestUserPermission(Permission.Microphone);
        }

        joinChannel.onClick.AddListener(JoinChannel);
        leaveChannel.onClick.AddListener(LeaveChannel);
        muteButton.onClick.AddListener(MuteButtonTapped);

        // start sdk
        mRtcEngine = IRtcEngine.GetEngine(appId);

        versionText.GetComponent<Text>().text = "Version : " + getSdkVersion();

        // register app status event handlers
        mRtcEngine.OnJoinChannelSuccess += (string channelName, uint uid, int elapsed) => 
        {
            string joinSuccessMessage = string.Format("joinChannel callback uid: {0}, channel: {1}, version: {2}", uid, channelName, getSdkVersion());
			Debug.Log(joinSuccessMessage);
            mShownMessage.GetComponent<Text>().text = joinSuccessMessage;

            muteButton.enabled = true;
        };
        mRtcEngine.OnLeaveChannel += (RtcStats stats) => 
        {
            string leaveChannelMessage = string.Format("onLeaveChannel callback duration {0}, tx: {1}, rx: {2}, tx kbps: {3}, rx kbps: {4}", stats.duration, stats.txBytes, stats.rxBytes, stats.txKBitRate, stats.rxKBitRate);
			Debug.Log(leaveChannelMessage);
            mShownMessage.GetComponent<Text>().text = leaveChannelMessage;

            muteButton.enabled = false;
            if (isMuted)
                MuteButtonTapped();
        };
        mRtcEngine.OnUserJoined += (uint uid, int elapsed) => 
        {
            Debug.Log("onUserJoined callback uid " + uid + " " + elapsed);
        };
        mRtcEngine.OnUserOffline += (uint uid, USER_OFFLINE_REASON reason) => 
        {
            Debug.Log("onUserOffline callback uid " + uid + " " + reason);
        };
        mRtcEngine.OnVolumeIndication += (AudioVolumeInfo[] speakers, int speakerNumber, int totalVolume) => 
        {
            if (speakerNumber == 0 || speakers == null)
            {
                Debug.Log("onVolumeIndication only local " + totalVolume);
            }

            for (int idx = 0; idx < speakerNumber; idx++)
            {
                Debug.Log(speakerNumber + " onVolumeIndication " + speakers[idx].uid + " " + speakers[idx].volume);
            }
        };
        mRtcEngine.OnUserMutedAudio += (uint uid, bool muted) => 
        {
            Debug.Log("onUserMuted callback uid " + uid + " " + muted);
        };
        mRtcEngine.OnWarning += (int warn, string msg) => 
        {
            string description = IRtcEngine.GetErrorDescription(warn);
			Debug.Log(string.Format("onWarning callback {0} {1} {2}", warn, msg, description));
        };
		mRtcEngine.OnError += (int error, string msg) =>
        {
            string description = IRtcEngine.GetErrorDescription(error);
			Debug.Log(string.Format("onError callback {0} {1} {2}", error, msg, description));
        };
        mRtcEngine.OnRtcStats += (RtcStats stats) => 
        {
            Debug.Log(string.Format("onRtcStats callback duration {0}, tx: {1}, rx: {2}, tx kbps: {3}, rx kbps: {4}, tx(a) kbps: {5}, rx(a) kbps: {6} users {7}",
                stats.duration, stats.txBytes, stats.rxBytes, stats.txKBitRate, stats.rxKBitRate, stats.txAudioKBitRate, stats.rxAudioKBitRate, stats.userCount));

            // you can get values here for song progress and position whenever stats are sent, mp3 version is an integer
            int musicLength = mRtcEngine.GetAudioMixingDuration(); // returns integer mp3's length in seconds if agora's method is used.
            int currentDuration = mRtcEngine.GetAudioMixingCurrentPosition(); // returns the audio mixing file playback position in ms
            Debug.Log(string.Format("Mixing File Meta {0}, {1}", musicLength, currentDuration));
        };
        mRtcEngine.OnAudioRouteChanged += (AUDIO_ROUTE route) =>
        {
            Debug.Log(string.Format("onAudioRouteChanged {0}", route));
        };
        mRtcEngine.OnRequestToken += () =>
        {
            Debug.Log(string.Format("OnRequestToken"));
        };
        mRtcEngine.OnConnectionInterrupted += () =>
        {
            Debug.Log(string.Format("OnConnectionInterrupted"));
        };
        mRtcEngine.OnConnectionLost += () =>
        {
            Debug.Log(string.Format("OnConnectionLost"));
        };

        mRtcEngine.SetLogFilter(LOG_FILTER.INFO);
        mRtcEngine.SetChannelProfile(CHANNEL_PROFILE.CHANNEL_PROFILE_COMMUNICATION);
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void JoinChannel()
    {
        string channelName = mChannelNameInputField.text.Trim();
        Debug.Log(string.Format("tap joinChannel with channel name {0}", channelName));
        
        if (string.IsNullOrEmpty(channelName))
        {
            return;
        }
        
        mRtcEngine.JoinChannel(channelName, "extra", 0);
    }

    public void LeaveChannel() {
        mRtcEngine.LeaveChannel();

        string channelName = mChannelNameInputField.text.Trim();

        Debug.Log(string.Format("left channel name {0}", channelName));
    }



    void OnApplicationQuit()
    {
        if (mRtcEngine != null) {
            IRtcEngine.Destroy();
        }
    }

    #region -- Get Data ---

    public string getSdkVersion(){
        return IRtcEngine.GetSdkVersion();
    }
    #endregion

    /// <summary>
    /// Toggle mute/umnute boolean that determines whether your mic is muted
    /// </summary>

    private void MuteButtonTapped()
    {
        var buttonText = (isMuted) ? "Mute" : "Unmute";
        var text = muteButton.GetComponentInChildren<Text>();
        
        if (text != null)
            text.text = buttonText;

        isMuted = !isMuted;
        mRtcEngine.EnableLocalAudio(!isMuted);
    }
}
