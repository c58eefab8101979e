/*
 * Runs voice chat for the current Photon room through the Agora RTC engine, in single-channel or
 * multi-channel mode as AppManager.instance.multiChannelVoice selects. Start fixes the uid and
 * channel prefix, then StartWithDelay builds the engine and either joins one channel named after
 * the room or starts a once-per-second loop that joins the channels around the player's grid cell.
 * Join callbacks record the channel, reapply the mute state and, in multi mode, publish the
 * microphone only to myMainChannel. Mute and pan/gain calls go to the engine in single mode and to
 * each joined channel in multi mode.
 */
using agora_gaming_rtc;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Managers;
using Serializables;
using Unity.RemoteConfig;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class AgoraVoiceHelper : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; the other scripts reach the voice system through it.
    /// </summary>
    public static AgoraVoiceHelper instance;
    /// <summary>
    /// When multiChannelVoice is set, Start replaces this with a separate id string before
    /// StartWithDelay builds the engine config from it.
    /// </summary>
    [SerializeField]
    private string appId = "YOUR APP ID";

    /// <summary>
    /// Added to the Photon actor number to form myUID; for example, actor 3 gives uid 103.
    /// </summary>
    [HideInInspector]
    public int actorNumOffset = 100;

    private IRtcEngine mRtcEngine;
    private IAudioEffectManager audioEffectManager;
    /// <summary>
    /// Starts true, so the local microphone is muted when a channel is first joined; join callbacks
    /// reapply it through SetMuteState.
    /// </summary>
    private bool isMuted = true;

    /// <summary>
    /// onLeaveChannelHandler reads these two flags to decide whether the engine is destroyed once a
    /// single-mode leave completes.
    /// </summary>
    private bool isLeaving;
    private bool isChangingPhotonRoom;

    /// <summary>
    /// Set true by the join callback; single-mode OnBackClicked uses it to choose between waiting
    /// for a leave event and destroying the engine directly.
    /// </summary>
    private bool inChannel;

    /// <summary>
    /// In single mode this is replaced by the uid the engine reports on join. In multi mode it
    /// stays actor number plus offset and is passed to every channel join and token request.
    /// </summary>
    private uint myUID;

    //For multichannel
    private List<string> currentlyJoinedChannels = new List<string>();
    /// <summary>
    /// Snapshot of the channels joined on the previous tick, compared against the new suggestions
    /// to find channels to join and to leave.
    /// </summary>
    private List<string> previouslyJoinedChannels = new List<string>();
    /// <summary>
    /// Candidate channels for the player's cell and its neighbours, rebuilt on every tick of
    /// MultiChannelAdjustmentRepeat.
    /// </summary>
    private List<string> suggestedChannels = new List<string>();
    /// <summary>
    /// One AgoraChannel per channel name, created on the first join and kept for reuse after
    /// leaving; the channels are released only in ReleaseChannelPool.
    /// </summary>
    private Dictionary<string, AgoraChannel> channelPool = new Dictionary<string, AgoraChannel>();

    /// <summary>
    /// Kept so that channels joined later pick up the same remote mute state in
    /// onJoinChannelHandler.
    /// </summary>
    [HideInInspector]
    public bool ALLMUTED;

    //For token sessions
    private Dictionary<string, AgTokenResponse> agTokenPool = new Dictionary<string, AgTokenResponse>();
    //Keep single instance of media options
    private ChannelMediaOptions myChannelMediaOptions = new ChannelMediaOptions(true, false);
    /// <summary>
    /// Id of the one channel the microphone is published to, or empty when there is none.
    /// </summary>
    private string publishingToThisChannel;

    private bool haveAskedForMicPermission;

    
    /// <summary>
    /// ActivateSpinners shows the spinners and hides these buttons, and DeactivateSpinners reverses
    /// that.
    /// </summary>
    [Header("UI References")]
    public GameObject PTT_Spinner;
    public GameObject MuteOthers_Spinner;

    public GameObject PTTButtonObj;
    public GameObject MuteOthersButtonObj;

    /// <summary>
    /// Channel for the player's own cell, and the only one the microphone is published to;
    /// myPrevChannel holds the value from the previous tick.
    /// </summary>
    private string myMainChannel;
    private string myPrevChannel;

    /// <summary>
    /// The Photon room name, put in front of every multi-channel name so that different rooms do
    /// not share channels.
    /// </summary>
    private string channelPrefix;

    //For initial setup
    private bool firstJoinChannelDone;

    void ActivateSpinners()
    {
        // Each reference is checked before use, so UI objects left unassigned are skipped.
        if(MuteOthers_Spinner)
        {
            MuteOthers_Spinner.SetActive(true);
        }
        if(PTT_Spinner)
        {
            PTT_Spinner.SetActive(true);
        }

        if(MuteOthersButtonObj)
        {
            MuteOthersButtonObj.SetActive(false);
        }
        if(PTTButtonObj)
        {
            PTTButtonObj.SetActive(false);
        }
    }

    public bool CheckSpinnersActive()
    {
        // activeInHierarchy is false for a spinner under an inactive parent, so this returns true
        // only when both spinners are actually visible.
        if(MuteOthers_Spinner.activeInHierarchy && PTT_Spinner.activeInHierarchy)
        {
            return true;
        }
        return false;
    }

    public void DeactivateSpinners()
    {
        if(MuteOthers_Spinner)
        {
            MuteOthers_Spinner.SetActive(false);
        }
        if(PTT_Spinner)
        {
            PTT_Spinner.SetActive(false);
        }

        if(MuteOthersButtonObj)
        {
            MuteOthersButtonObj.SetActive(true);
        }
        if(PTTButtonObj)
        {
            PTTButtonObj.SetActive(true);
        }
    }

    void Awake()
    {
        instance = this; 
        // Voice is dropped when the remote config key forceSinglePlayer is true or the app is in
        // single-player or no-voice mode. Destroy(this) removes only this component, not the
        // GameObject.
        if(ConfigManager.appConfig.GetBool("forceSinglePlayer", false) || AppManager.instance.singlePlayerMode || AppManager.instance.noVoice)
        {
            Destroy(this);
        }
    }
    void Start()
    {
        // Reads PhotonNetwork.CurrentRoom, so a Photon room must already be joined when this runs.
        channelPrefix = PhotonNetwork.CurrentRoom.Name;

        myUID = (uint)(PhotonNetwork.LocalPlayer.ActorNumber + actorNumOffset);

        if(AppManager.instance.multiChannelVoice)
        {
            appId = "YOUR_MULTICHANNEL_APP_ID";
        }
        // Only asks for Android microphone permission and does not wait for the answer before the
        // engine starts.
        if (!UnityEngine.Android.Permission.HasUserAuthorizedPermission(UnityEngine.Android.Permission.Microphone))
        {
            UnityEngine.Android.Permission.RequestUserPermission(UnityEngine.Android.Permission.Microphone);
        }

        ActivateSpinners();
         StartCoroutine(StartWithDelay());
    
    }

    IEnumerator StartWithDelay()
    {
        // The multi-channel flag is set before any channel is created. Single-engine event
        // handlers are subscribed only in single mode, because in multi mode each channel gets its
        // own callbacks in GARRANEXJoinMultiChannelWithToken.
        RtcEngineConfig engineConfig = new RtcEngineConfig(appId, AREA_CODE.AREA_CODE_NA);

        mRtcEngine = IRtcEngine.GetEngine(engineConfig);

        if(AppManager.instance.multiChannelVoice)
        {
            mRtcEngine.SetMultiChannelWant(true);
        }

        audioEffectManager = mRtcEngine.GetAudioEffectManager();
        audioEffectManager.SetVoiceOnlyMode(true);

        // Position indication is turned on so that the pan and gain set through SetPanGain apply
        // to remote voices.
        mRtcEngine.EnableSoundPositionIndication(true);

        mRtcEngine.SetAudioProfile(AUDIO_PROFILE_TYPE.AUDIO_PROFILE_SPEECH_STANDARD, AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_CHATROOM_ENTERTAINMENT);
        
        if(!AppManager.instance.multiChannelVoice)
        {
            mRtcEngine.OnJoinChannelSuccess += onJoinChannelHandler;
            mRtcEngine.OnLeaveChannel += onLeaveChannelHandler;

            mRtcEngine.OnConnectionStateChanged += OnConnectionStateChanged;
            mRtcEngine.OnConnectionLost += onConnectionLostHandler;
        }
        
        mRtcEngine.SetLogFilter(LOG_FILTER.ERROR);

        mRtcEngine.SetChannelProfile(CHANNEL_PROFILE.CHANNEL_PROFILE_COMMUNICATION);

        // Single mode joins at once; multi mode waits for the adjustment loop to find the player's
        // cell.
        if(!AppManager.instance.multiChannelVoice)
        {
            JoinChannel();
        }
        else
        {
            StartCoroutine(MultiChannelAdjustmentRepeat());
        }
        
        yield return new WaitForSecondsRealtime(1);
    }

    private void onConnectionLostHandler()
    {
        
        ToastManager.instance.ShowToast("Oh oh. Voice connection lost.");
    }

    private void OnConnectionStateChanged(CONNECTION_STATE_TYPE type, CONNECTION_CHANGED_REASON_TYPE reason)
    {
        // Only two state and reason pairs produce a toast; every other connection change is
        // ignored.
        if(type == CONNECTION_STATE_TYPE.CONNECTION_STATE_RECONNECTING && reason == CONNECTION_CHANGED_REASON_TYPE.CONNECTION_CHANGED_INTERRUPTED)
        {
            ToastManager.instance.showToast("Voice connection interrputed. Reconnecting...");
        }
        else if(type == CONNECTION_STATE_TYPE.CONNECTION_STATE_FAILED && reason == CONNECTION_CHANGED_REASON_TYPE.CONNECTION_CHANGED_JOIN_FAILED)
        {
            ToastManager.instance.showToast("Voice connection failed. Please re-enter the space");
        }
        else if(type == CONNECTION_STATE_TYPE.CONNECTION_STATE_CONNECTED)
        {
        }
    }

    private void onVolumeIndicationHandler(AudioVolumeInfo[] speakers, int speakerNumber, int totalVolume)
    {
        
    }

    private void onLeaveChannelHandlerMulti(string channelName, RtcStats stats)
    {
        
    }

    private void onLeaveChannelHandler(RtcStats stats)
    {
        // The engine is destroyed only after a leave the user started or a Photon room change;
        // otherwise it is kept so the channel can be rejoined.
        if(!AppManager.instance.multiChannelVoice)
        {
            inChannel = false;
            if(isLeaving)
            {
                if(EnvUIHelper.instance)
                {
                    EnvUIHelper.instance.AgoraOut();
                }
                IRtcEngine.Destroy();
            }
            else if(isChangingPhotonRoom)
            {
                IRtcEngine.Destroy();
            }
        }
    }

    private void SetAgoraIDOnPhoton(uint uid)
    {
        if(AppManager.instance.multiChannelVoice) return;
        // Stores the Agora uid as a long under the player custom property "a"; this does nothing
        // in multi mode.
        Hashtable props = new Hashtable
        {
            {"a", (long)uid},
        };
        PhotonNetwork.LocalPlayer.SetCustomProperties(props);
    }

    public void SetPanGain(uint uid, double pan, double gain)
    {
        if(!AppManager.instance.multiChannelVoice)
        {
            audioEffectManager.SetRemoteVoicePosition(uid, pan, gain);
        }
        else
        {
            // In multi mode the same uid is positioned in each joined channel, since the code does
            // not track which channel that speaker is in.
            for(int i = 0; i < currentlyJoinedChannels.Count; i++)
            {
                if(!string.IsNullOrEmpty(currentlyJoinedChannels[i]))
                {
                    channelPool[currentlyJoinedChannels[i]].SetRemoteVoicePosition(uid, pan, gain);
                }
            }
        }
    }

    /// <summary>
    /// Shared by the single engine's OnJoinChannelSuccess and each pooled channel's
    /// ChannelOnJoinChannelSuccess, so channelName always names the channel that was joined.
    /// </summary>
    private void onJoinChannelHandler(string channelName, uint uid, int elapsed)
    {
        if(!AppManager.instance.multiChannelVoice)
        {
            inChannel = true;
            // Keeps the uid the engine assigned, because single-mode JoinChannel passes uid 0.
            myUID = uid;
            SetMuteState(isMuted);

            //Set mute on all
            if(AudiVoiceTrigger.instance == null)
            {
                // Without AudiVoiceTrigger.instance, the uid is published right away, every remote
                // voice is muted with no toast, and the uid is published again after a delay.
                SetAgoraIDOnPhoton(uid);
                MuteAllRemoteAudio(true);
                StartCoroutine(SetAgoraIDOnPhotonWithDelay());
            }
        }
        else
        {
            inChannel = true;
            if(!firstJoinChannelDone)
            {
                firstJoinChannelDone = true;
                ToastManager.instance.showToast("Connecting voice chat...");
                SetMuteState(isMuted);
                //Set mute on all
                if(AudiVoiceTrigger.instance == null)
                {
                    MuteAllRemoteAudio(true);
                }
            }

            // Channels are added here, not when the join is requested, so a channel appears in
            // currentlyJoinedChannels only after its join succeeds.
            if(!currentlyJoinedChannels.Contains(channelName))
            {
                currentlyJoinedChannels.Add(channelName);
            }
            SetMuteState(isMuted);

            //Should refresh audio lookup just in case
            if(LocalPosAudioHelper.instance)
            {
                LocalPosAudioHelper.instance.UpdatePanGainAdhoc();
            }

            // The new channel follows the current ALLMUTED state instead of the engine's default.
            if(ALLMUTED)
            {
                channelPool[channelName].MuteAllRemoteAudioStreams(true);
            }
            else
            {
                channelPool[channelName].MuteAllRemoteAudioStreams(false);
            }    

            // Covers the case where the main channel's join finishes after the loop already tried
            // to publish.
            if(channelName.Equals(myMainChannel))
            {
                GARRANEXPublishToChannel(channelPool[channelName]);
            }
        }
    }

    /// <summary>
    /// Writes the same uid property again at 5 and 10 seconds after the first write.
    /// </summary>
    IEnumerator SetAgoraIDOnPhotonWithDelay()
    {
        yield return new WaitForSecondsRealtime(5);
        SetAgoraIDOnPhoton(myUID);
        yield return new WaitForSecondsRealtime(5);
        SetAgoraIDOnPhoton(myUID);
    }

    public void SetMuteState(bool state)
    {
        // The state is stored even when there is no engine yet, so join callbacks can apply it
        // later.
        isMuted = state;
        if(mRtcEngine != null)
        {
            mRtcEngine.MuteLocalAudioStream(state);
        }
    }

    

    public void UnmuteAllRemoteAudio(bool silent = false)
    {
        if(!AppManager.instance.multiChannelVoice)
        {
            // In single mode ALLMUTED changes and the toast shows only when the engine call
            // returns 0. In multi mode the flag is set first and applied to each joined channel.
            if(mRtcEngine.MuteAllRemoteAudioStreams(false) == 0)
            {
                ALLMUTED = false;
                if(LocalPosAudioHelper.instance)
                {
                    // Single mode also rebuilds the audio lookup from the player list after
                    // unmuting.
                    LocalPosAudioHelper.instance.RefreshLookupFromPlayerList();
                }
                if (!silent) ToastManager.instance.showToast("Unmuting other voices");
            };
        }
        else
        {
            ALLMUTED = false;
            for(int i = 0; i < currentlyJoinedChannels.Count; i++)
            {
                if(!string.IsNullOrEmpty(currentlyJoinedChannels[i]))
                {
                    channelPool[currentlyJoinedChannels[i]].MuteAllRemoteAudioStreams(false);
                }
            }
            if (!silent) ToastManager.instance.showToast("Unmuting other voices");
        }
    }

    /// <summary>
    /// Mirrors UnmuteAllRemoteAudio; pass silent true to skip the toast.
    /// </summary>
    public void MuteAllRemoteAudio(bool silent = false)
    {
        if(!AppManager.instance.multiChannelVoice)
        {
            if(mRtcEngine.MuteAllRemoteAudioStreams(true) == 0)
            {
                ALLMUTED = true;
                if (!silent) ToastManager.instance.showToast("Muting other voices");
            };
        }
        else
        {
            ALLMUTED = true;
            for(int i = 0; i < currentlyJoinedChannels.Count; i++)
            {
                if(!string.IsNullOrEmpty(currentlyJoinedChannels[i]))
                {
                    channelPool[currentlyJoinedChannels[i]].MuteAllRemoteAudioStreams(true);
                }
            }
            if (!silent) ToastManager.instance.showToast("Muting other voices");
        }
    }

    public void MuteRemoteUser(uint uid, bool state)
    {
        if(!AppManager.instance.multiChannelVoice)
        {
            if(mRtcEngine != null)
            {
                mRtcEngine.MuteRemoteAudioStream(uid, state);
            }
        }
        else
        {
            for(int i = 0; i < currentlyJoinedChannels.Count; i++)
            {
                if(!string.IsNullOrEmpty(currentlyJoinedChannels[i]))
                {
                    channelPool[currentlyJoinedChannels[i]].MuteRemoteAudioStream(uid, state);
                }
            }
        }
    }

    void OnApplicationQuit()
    {
        // Coroutines are stopped first so the adjustment loop cannot join channels while the
        // engine shuts down.
        StopAllCoroutines();
        ShutDownEngine();
    }

    void OnDestroy()
    {
        StopAllCoroutines();
        // Shutdown runs while the channel and token pools still exist; only afterwards are they
        // dropped.
        ShutDownEngine();
        instance = null;
        currentlyJoinedChannels = null;
        previouslyJoinedChannels = null;
        suggestedChannels = null;
        channelPool = null;
        agTokenPool = null;
        mRtcEngine = null;
    }

    

    public void ShutDownEngine()
    {
        // Single mode leaves its one channel. Multi mode unpublishes, leaves every pooled channel,
        // not just the joined ones, and releases them before the engine is destroyed.
        if(!AppManager.instance.multiChannelVoice)
        {
            if(mRtcEngine != null)
            {
                mRtcEngine.LeaveChannel();
            }
        }
        else
        {
            GARRANEXUnpublishFromActiveChannel();
            LeaveAllChannels();
            ReleaseChannelPool();
        }
        if(mRtcEngine != null)
        {
            IRtcEngine.Destroy();
        }
    }

    /// <summary>
    /// Leaves the single-engine channel; onLeaveChannelHandler then decides whether to destroy the
    /// engine.
    /// </summary>
    public void LeaveChannel()
    {
        mRtcEngine.LeaveChannel();
    }

    public void JoinChannel()
    {
        if(!AppManager.instance.multiChannelVoice)
        {
            if(AppManager.instance.noVoice) return;
            if(!string.IsNullOrEmpty(PhotonNetwork.CurrentRoom.Name))
            {
                // The channel is named after the Photon room, with info "extra" and uid 0, so the
                // engine assigns the uid.
                mRtcEngine.JoinChannel(PhotonNetwork.CurrentRoom.Name, "extra", 0);
            }
            else
            {
                ToastManager.instance.showToast("Oops. Something's wrong with the voice chat.");
            }
        }
    }

    public void OnChangingPhotonRoom()
    {
        // Read by onLeaveChannelHandler so the engine is destroyed once the leave completes.
        isChangingPhotonRoom = true;
    }

    public void OnBackClicked()
    {
        if(!AppManager.instance.multiChannelVoice)
        {
            isLeaving = true;
            if(AppManager.instance.noVoice) 
            {
                EnvUIHelper.instance.AgoraOut();
                return;
            }
            // With no joined channel, the engine is destroyed at once rather than waiting for a
            // leave event.
            if(!inChannel) //If player has not joined my channel, and i still press escape
            {
                if(EnvUIHelper.instance)
                {
                    EnvUIHelper.instance.AgoraOut();
                }
                IRtcEngine.Destroy();
                mRtcEngine = null;
                return;
            }
            if(mRtcEngine == null) //If mRtcEngine is missing for some reason
            {
                if(EnvUIHelper.instance)
                {
                    EnvUIHelper.instance.AgoraOut();
                }
                return;
            }
            // onLeaveChannelHandler, seeing isLeaving, calls AgoraOut and destroys the engine when
            // the leave completes.
            mRtcEngine.LeaveChannel();
        }
        else
        {
            // Multi mode shuts down at once, then tells the UI.
            isLeaving = true;
            ShutDownEngine();
            if(EnvUIHelper.instance)
            {
                EnvUIHelper.instance.AgoraOut();
            }
        }
    }

    /// <summary>
    /// Each second, while the position helpers and player target exist, works out the player's
    /// cell, joins the nearby channels that have people or are the main channel, publishes to the
    /// main channel and leaves the rest.
    /// </summary>
    IEnumerator MultiChannelAdjustmentRepeat()
    {
        while(true)
        {
            if(LocalPosAudioHelper.instance != null && AgoraMultiChannelHelper.instance != null && AgoraMultiChannelHelper.instance.target != null)
            {
                LocalPosAudioHelper.instance.GetChannelPopulations(channelPrefix);
                
                myPrevChannel = myMainChannel;
                
                int xChannelIndex = AgoraMultiChannelHelper.instance.GetXChannelIndexForPlayer();
                int zChannelIndex = AgoraMultiChannelHelper.instance.GetZChannelIndexForPlayer(); 
                
                suggestedChannels.Clear();

                // In 2D mode the 3 by 3 block of cells around the player is suggested. For
                // example, x 4 and z 7 give main channel prefix+"004007" plus eight neighbours
                // such as prefix+"003006" and prefix+"005008".
                if(AppManager.instance.is2dMultiChannel)
                {
                    string myZ = string.Format("{0:000}", zChannelIndex);
                    string myX = string.Format("{0:000}", xChannelIndex);

                    string zMin = string.Format("{0:000}", zChannelIndex - 1);
                    string zPlus = string.Format("{0:000}", zChannelIndex + 1);
                    string xMin = string.Format("{0:000}", xChannelIndex - 1);
                    string xPlus = string.Format("{0:000}", xChannelIndex + 1);

                    suggestedChannels.Add(channelPrefix + xMin + myZ);
                    suggestedChannels.Add(channelPrefix + myX + myZ);
                    suggestedChannels.Add(channelPrefix + xPlus + myZ);

                    suggestedChannels.Add(channelPrefix + myX + zMin);
                    suggestedChannels.Add(channelPrefix + myX + zPlus);

                    suggestedChannels.Add(channelPrefix + xPlus + zPlus);
                    suggestedChannels.Add(channelPrefix + xMin + zMin);
                    suggestedChannels.Add(channelPrefix + xMin + zPlus);
                    suggestedChannels.Add(channelPrefix + xPlus + zMin);

                    myMainChannel = channelPrefix + myX + myZ;
                }
                else
                {
                    // In 1D mode three unpadded names are suggested; for example, x 4 gives
                    // prefix+"3", prefix+"4" and prefix+"5", with prefix+"4" as main.
                    suggestedChannels.Add(channelPrefix + (xChannelIndex - 1).ToString());
                    suggestedChannels.Add(channelPrefix + xChannelIndex.ToString());
                    suggestedChannels.Add(channelPrefix + (xChannelIndex + 1).ToString());

                    myMainChannel = channelPrefix + xChannelIndex.ToString();
                }

                // A copy is taken before clearing, because currentlyJoinedChannels is rebuilt from
                // kept channels here and from new joins in onJoinChannelHandler.
                previouslyJoinedChannels = new List<string>(currentlyJoinedChannels);

                currentlyJoinedChannels.Clear();

                for(int i = 0; i < suggestedChannels.Count; i++)
                {
                    string x = suggestedChannels[i];
                    if(!previouslyJoinedChannels.Contains(x))
                    {
                        // New channels are joined only if populated or the main channel; their
                        // names are added later by the join callback.
                        if(LocalPosAudioHelper.instance.HasPeople(x) || myMainChannel.Equals(x))
                        {
                            GARRANEXJoinMultiChannelWithToken(x);
                        }
                    }   
                    else //if already in channel
                    {
                        if(LocalPosAudioHelper.instance.HasPeople(x) || myMainChannel.Equals(x))
                        { 
                            //Add it back into currently joined
                            if(!currentlyJoinedChannels.Contains(x))
                            {
                                currentlyJoinedChannels.Add(x);
                            }
                        }
                        // Republishes when the main channel changes to one already joined;
                        // GARRANEXPublishToChannel returns early if it is already the published
                        // channel.
                        if(myMainChannel.Equals(x))
                        {
                            GARRANEXPublishToChannel(channelPool[x]);
                        }
                    }       
                }
                
                for(int i = 0; i < previouslyJoinedChannels.Count; i++)
                {
                    string x = previouslyJoinedChannels[i];
                    // Channels that are no longer neighbours, or that are empty and not the main
                    // channel, are left but stay in channelPool.
                    if(!suggestedChannels.Contains(x))
                    {
                        GARRANEXLeaveMultiChannel(x);
                    }
                    else if(!LocalPosAudioHelper.instance.HasPeople(x) && !myMainChannel.Equals(x))
                    {
                        GARRANEXLeaveMultiChannel(x);
                    }
                }

                
            }
            yield return new WaitForSecondsRealtime(1);
            // Runs after the wait; the list is rebuilt from currentlyJoinedChannels on the next
            // tick anyway.
            previouslyJoinedChannels.Clear();
        }
    }

    private void GARRANEXJoinMultiChannelWithToken(string channelName)
    {
        //Get channel if channel has never been joined
        if(!channelPool.ContainsKey(channelName))
        {
            channelPool[channelName] = mRtcEngine.CreateChannel(channelName);
            channelPool[channelName].ChannelOnJoinChannelSuccess = onJoinChannelHandler;
            channelPool[channelName].ChannelOnLeaveChannel = onLeaveChannelHandlerMulti;
        }
        // The join itself happens in JoinAfterValidToken, possibly later, once a token is
        // available.
        GetValidToken(channelName);
    }

    private void JoinAfterValidToken(string channelName)
    {
        //join with token
        channelPool[channelName].JoinChannel(agTokenPool[channelName].token, null, myUID, myChannelMediaOptions);
    }

    private void GetValidToken(string channelName)
    {
        // A cached token is reused only if more than 300 seconds remain. For example, at Time.time
        // 1000 a token with expiresAt 1400 is reused (1300 < 1400), but one with expiresAt 1250 is
        // fetched again.
        if(agTokenPool.ContainsKey(channelName) && Time.time + 300f < agTokenPool[channelName].expiresAt)
        {
            JoinAfterValidToken(channelName);
            return;
        }
        FirebaseManager.instance.tokenManager.GetAgToken(myUID.ToString(), channelName, (AgTokenResponse response) => {
            // Turns the relative expiresIn seconds into an absolute Time.time deadline.
            response.expiresAt = Time.time + response.expiresIn;
            agTokenPool[channelName] = response;
            JoinAfterValidToken(channelName);
        }, error => {
            Debug.Log(error);
            ToastManager.instance.ShowToast(error.Message);
        });
    }

    private void GARRANEXLeaveMultiChannel(string channelName)
    {
        // Leaving keeps the channel in channelPool so a later join can reuse it.
        channelPool[channelName].LeaveChannel();
    }

    private void GARRANEXPublishToChannel(AgoraChannel thisChannel)
    {
        // Keeps at most one published channel: returns if already publishing here, otherwise
        // unpublishes the old one first.
        if(!string.IsNullOrEmpty(publishingToThisChannel) && publishingToThisChannel.Equals(thisChannel.ChannelId()))
        {
            return;
        }
        if(!string.IsNullOrEmpty(publishingToThisChannel))
        {
            int ret = channelPool[publishingToThisChannel].Unpublish();
            if(ret == 0)
            {
                publishingToThisChannel = "";
            }
        }
        //Publish to current channel
        int retCode = thisChannel.Publish();
        // Records the new id only when Publish returns 0; otherwise no channel is marked as
        // published.
        if(retCode == 0)
        {
            publishingToThisChannel = thisChannel.ChannelId();
        }
        else
        {
            publishingToThisChannel = "";
        }
    }

    private void GARRANEXUnpublishFromActiveChannel()
    {
        // Unpublishes without clearing publishingToThisChannel.
        if(!string.IsNullOrEmpty(publishingToThisChannel))
        {
            if(channelPool.ContainsKey(publishingToThisChannel))
            {
                channelPool[publishingToThisChannel].Unpublish();
            }
        }
    }

    private void LeaveAllChannels()
    {
        foreach(KeyValuePair<string, AgoraChannel> pair in channelPool)
        {
            pair.Value.LeaveChannel();
        }
    }

    private void ReleaseChannelPool()
    {
        foreach(KeyValuePair<string, AgoraChannel> pair in channelPool)
        {
            pair.Value.ReleaseChannel();
        }
    }


}
