/*
 * Drives positional voice chat in a Photon room by muting, panning and setting the gain of each
 * remote player. Other code registers player views with AddToCurrentMembers and
 * RemoveFromCurrentMembers. A repeating one-second loop then places each registered player in this
 * object's local space and passes a mute state, a pan and a gain to AgoraVoiceHelper. The voice ID
 * depends on the mode. In single-channel mode it is the player's "a" custom property, stored in
 * photonAgoraLookup. In multi-channel mode it is ActorNumber plus actorNumOffset. The loop starts
 * six seconds after Start, or sooner through Update's automatic or keyboard trigger, and it is
 * restarted whenever a player leaves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Unity.RemoteConfig;

public class LocalPosAudioHelper : Photon.Pun.MonoBehaviourPunCallbacks {

    public static LocalPosAudioHelper instance;

    /// <summary>
    /// Default radius used to size the projector at initialisation; the radius used for muting and
    /// volume is later replaced by RefreshFallOffRad whenever the config gives a usable value.
    /// </summary>
    private float listeningRadius = 7f;
    private AnimationCurve falloffCurve;
    public Projector myProjector;
    /// <summary>
    /// Squared listening radius; AssignPanGain compares squared distances against it, so no square
    /// root is needed.
    /// </summary>
    private float rad2;

    /// <summary>
    /// Maps Photon UserId to voice ID, filled only in single-channel mode.
    /// </summary>
    private Dictionary<string, long> photonAgoraLookup = new Dictionary<string, long>();
    private List<PhotonView> currentMembers = new List<PhotonView>();
    /// <summary>
    /// Last mute state sent per voice ID, so MuteThisRemoteUser can skip sending the same state
    /// again in single-channel mode.
    /// </summary>
    private Dictionary<long, bool> mutedAgoraIDs = new Dictionary<long, bool>();
    /// <summary>
    /// Channel names rebuilt by GetChannelPopulations and read by HasPeople.
    /// </summary>
    private List<string> populatedChannels = new List<string>();

    private bool okToGo = true;
    private float myFalloffMultiplier = 1f;
    private bool initDone = false;

    /// <summary>
    /// Time at Awake, the base for Update's 10 and 15 second thresholds.
    /// </summary>
    private float timeRef;
    /// <summary>
    /// Handle to the running loop; each starter stops it first, so at most one loop runs from these
    /// paths.
    /// </summary>
    private Coroutine runningPanGainCoroutine;

    /// <summary>
    /// The static instance is set before the destroy check, and OnDestroy sets it back to null, so
    /// callers testing instance see nothing once voice is disabled.
    /// </summary>
    void Awake() {
        timeRef = Time.time;
        instance = this;
        falloffCurve = AppManager.instance.falloffCurve;
        rad2 = listeningRadius * listeningRadius;

        // with no voice OR SinglePlayer -> destroy this component
        if (ConfigManager.appConfig.GetBool("forceSinglePlayer") || AppManager.instance.singlePlayerMode || AppManager.instance.noVoice) {
            Destroy(this);
        }
    }

    private void OnDestroy() {
        falloffCurve = null;
        myProjector = null;
        photonAgoraLookup = null;
        currentMembers = null;
        mutedAgoraIDs = null;
        populatedChannels = null;
        instance = null;
    }

    // Start is called before the first frame update
    void Start() {
        // The multiplier must be read before RefreshFallOffRad, because it scales the configured
        // radius.
        myFalloffMultiplier = EnvSceneReferences.instance.fallOffMultiplier;
        RefreshFallOffRad();
        RefreshLookupFromPlayerList();
        StartCoroutine(InitWithDelay());
    }

    /// <summary>
    /// The automatic path fires only while initDone is false, so it runs at most once. The manual
    /// Alt+V+R path has no such check, so after 15 seconds it can restart the loop again and again.
    /// </summary>
    private void Update() {
        // can no longer just go by time because AssetBundle.Load assets are not loaded yet at this point....
        if (!initDone && Time.time > timeRef + 10f && AgoraVoiceHelper.instance) {
            ToastManager.instance.showToast("Force-activating voice chat (auto)");
            InitNow();
            return;
        }

        // force-activate Voice chat early (manually)
        if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.V) && Input.GetKeyDown(KeyCode.R)) {
            if (Time.time > timeRef + 15f) {
                if (AgoraVoiceHelper.instance) {
                    ToastManager.instance.showToast("Force-activating voice chat (manual)");
                    InitNow();
                }
            }
        }
    }

    /// <summary>
    /// Stops any running loop before starting a new one, so two loops never adjust the same
    /// players.
    /// </summary>
    void InitNow() {
        if (runningPanGainCoroutine != null) {
            StopCoroutine(runningPanGainCoroutine);
            runningPanGainCoroutine = null;
        }
        if (AgoraVoiceHelper.instance) {
            AgoraVoiceHelper.instance.DeactivateSpinners();
            AgoraVoiceHelper.instance.UnmuteAllRemoteAudio(true);
        }
        if (myProjector != null) {
            myProjector.orthographicSize = listeningRadius;
        }
        runningPanGainCoroutine = StartCoroutine(UpdateGainPanRepeat());

        initDone = true;
    }

    /// <summary>
    /// Waits in real time, so timeScale does not delay it, then does the same steps as InitNow. The
    /// projector is set to 7 here, but the loop's first RefreshFallOffRad resizes it if the config
    /// radius is valid.
    /// </summary>
    IEnumerator InitWithDelay() {
        yield return new WaitForSecondsRealtime(6f);
        if (runningPanGainCoroutine != null) {
            StopCoroutine(runningPanGainCoroutine);
            runningPanGainCoroutine = null;
        }
        if (AgoraVoiceHelper.instance) {
            AgoraVoiceHelper.instance.DeactivateSpinners();
            AgoraVoiceHelper.instance.UnmuteAllRemoteAudio(true);
        }
        if (myProjector != null) {
            myProjector.orthographicSize = listeningRadius;
        }
        runningPanGainCoroutine = StartCoroutine(UpdateGainPanRepeat());

        // let this go until app is restarted
        initDone = true;
    }

    /// <summary>
    /// Skips the local player. A remote player whose voice ID is new or has changed is mapped and
    /// muted at once, so they stay silent until AssignPanGain unmutes them when in range.
    /// </summary>
    public void RefreshLookupFromPlayerList() {
        if (AppManager.instance.multiChannelVoice) return; // skip lookup here for MultiChannel
        foreach (Photon.Realtime.Player eachPlayer in PhotonNetwork.PlayerList) {
            if (eachPlayer.UserId != PhotonNetwork.LocalPlayer.UserId) {
                if (eachPlayer.CustomProperties.ContainsKey("a")) {
                    // The cast requires the "a" property to hold a boxed long; any other type
                    // throws InvalidCastException.
                    long agoraID = (long)eachPlayer.CustomProperties["a"];
                    if (photonAgoraLookup.ContainsKey(eachPlayer.UserId)) {
                        // check to see if Value has changed for this Photon
                        if (photonAgoraLookup[eachPlayer.UserId] != agoraID) {
                            photonAgoraLookup[eachPlayer.UserId] = agoraID;
                            MuteThisRemoteUser(eachPlayer, true);
                        }
                    } else {
                        photonAgoraLookup[eachPlayer.UserId] = agoraID;
                        MuteThisRemoteUser(eachPlayer, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies the same new-or-changed rule as RefreshLookupFromPlayerList, but to a single
    /// property update.
    /// </summary>
    void UpdateRemotePlayerAgoraID(Photon.Realtime.Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps) {
        if (AppManager.instance.multiChannelVoice) return; // skip lookup here for MultiChannel
        if (targetPlayer.UserId == PhotonNetwork.LocalPlayer.UserId) {
            return;
        }
        if (changedProps.ContainsKey("a")) {
            long agoraID = (long)changedProps["a"];
            if (photonAgoraLookup.ContainsKey(targetPlayer.UserId)) {
                // check to see if Value has changed for this Photon
                if (photonAgoraLookup[targetPlayer.UserId] != agoraID) {
                    photonAgoraLookup[targetPlayer.UserId] = agoraID;
                    MuteThisRemoteUser(targetPlayer, true);
                }
            } else {
                photonAgoraLookup[targetPlayer.UserId] = agoraID;
                MuteThisRemoteUser(targetPlayer, true);
            }
        }
    }

    public override void OnPlayerPropertiesUpdate(Photon.Realtime.Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps) {
        UpdateRemotePlayerAgoraID(targetPlayer, changedProps);
    }

    /// <summary>
    /// Duplicates are ignored, so each view is adjusted once per pass.
    /// </summary>
    public void AddToCurrentMembers(PhotonView pV) {
        if (!currentMembers.Contains(pV)) {
            currentMembers.Add(pV);
        }
    }

    public void RemoveFromCurrentMembers(PhotonView pV) {
        if (currentMembers.Contains(pV)) {
            currentMembers.Remove(pV);
        }
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift unvisited entries; the null test also catches
    /// destroyed Unity objects.
    /// </summary>
    void ClearMissingCurrentMembers() {
        for (int i = currentMembers.Count - 1; i >= 0; i--) {
            if (currentMembers[i] == null || currentMembers[i].Owner == null || currentMembers[i].transform == null) {
                currentMembers.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Example: config 5 with multiplier 2 gives radius 10 and rad2 100. At 0.1 or below, the
    /// previous rad2 and projector size are kept.
    /// </summary>
    void RefreshFallOffRad() {
        float radius = ConfigManager.appConfig.GetFloat("voiceFallOffRad");
        radius *= myFalloffMultiplier;
        if (radius > 0.1f) {   // only if valid value found
            rad2 = radius * radius;  // actual squared radius, for performance
            if (myProjector != null) {
                myProjector.orthographicSize = radius;
            }
        }
    }

    /// <summary>
    /// Runs while okToGo is true; the radius is refreshed each pass, so config changes take effect
    /// within about a second.
    /// </summary>
    IEnumerator UpdateGainPanRepeat() {
        while (okToGo) {
            RefreshFallOffRad();
            foreach (PhotonView eachPV in currentMembers) {
                if (AgoraVoiceHelper.instance && !AgoraVoiceHelper.instance.ALLMUTED) {
                    AssignPanGain(eachPV);
                }
            }
            yield return new WaitForSecondsRealtime(1f);
        }
    }

    /// <summary>
    /// One immediate pass with the same logic as the loop, for callers that cannot wait for the
    /// next tick.
    /// </summary>
    public void UpdatePanGainAdhoc() {
        RefreshFallOffRad();
        foreach (PhotonView eachPV in currentMembers) {
            if (AgoraVoiceHelper.instance && !AgoraVoiceHelper.instance.ALLMUTED) {
                AssignPanGain(eachPV);
            }
        }
    }

    /// <summary>
    /// Example with rad2 49 and a player at local (3, 1, 4): the squared distance is 26 and the
    /// ratio is 0.53, so the player is in range. Since y is 1, the player is unmuted. Gain is the
    /// curve at 0.53 times 100. Pan is atan2(3, 4) times 2 over π, about 0.41, toward the right.
    /// </summary>
    void AssignPanGain(PhotonView pV) {
        if (pV == null || pV.transform == null || pV.Owner == null) {
            return;
        }
        Transform targetTrans = pV.transform;
        Vector3 pLocalPos = transform.InverseTransformPoint(targetTrans.position);

        // for masked VoiceChat - run a 2f y-Axis POS check
        float posSqrMag = Vector3.SqrMagnitude(pLocalPos);
        // A ratio above 1 means outside the radius, so the player is muted and pan and gain are
        // left as they were.
        bool isTooFarApart2dSqrMag = (posSqrMag / rad2) > 1;  // use this to block Voice here
        if (isTooFarApart2dSqrMag) {
            MuteThisRemoteUser(pV.Owner, true);
            return;
        }

        // MASKED VOICE CHAT - START
        // flag the user for muting - if *BELOW* 2 on y-axis
        if(pLocalPos.y < 2f) {
            // Anyone 2 or more units above on local y is muted even inside the radius.
            MuteThisRemoteUser(pV.Owner, false);
        } else {
            MuteThisRemoteUser(pV.Owner, true);
            return;
        }
        // MASKED VOICE CHAT - END

        float panVol = falloffCurve.Evaluate(posSqrMag / rad2);
        // The curve input is the squared-distance ratio, from 0 at the centre to 1 at the edge.
        // With this flag set, volume is full everywhere in range.
        if (ConfigManager.appConfig.GetBool("noFalloffCurve")) {
            panVol = 1f; // no fancy falloff, just "on/off"
        }
        // Because z is taken as absolute, a source behind pans the same as its mirror in front.
        // Sources on the local x axis give ±1, and a source at 45° gives ±0.5.
        float angleVal = Mathf.Atan2(pLocalPos.x, Mathf.Abs(pLocalPos.z)) * 2 / Mathf.PI;
        angleVal = Mathf.Clamp(angleVal, -1f, 1f);
        // Scales the 0–1 curve value to the 0–100 range passed to SetPanGain; the clamp guards
        // against curve values outside 0–1.
        panVol *= 100;
        panVol = Mathf.Clamp(panVol, 0f, 100f);

        // In single-channel mode, players without a lookup entry get no pan or gain; multi-channel
        // mode derives the ID from ActorNumber instead.
        if (!AppManager.instance.multiChannelVoice) {
            if (photonAgoraLookup.ContainsKey(pV.Owner.UserId) && AgoraVoiceHelper.instance) {
                AgoraVoiceHelper.instance.SetPanGain((uint)photonAgoraLookup[pV.Owner.UserId], angleVal, panVol);
            }
        } else {
            // ActorNum shifted to higher range for Agora compatibility
            // also avoids collisions with ActorNums in Mirror Scenes
            uint sn = (uint)(pV.Owner.ActorNumber + AgoraVoiceHelper.instance.actorNumOffset);
            if (AgoraVoiceHelper.instance) {
                AgoraVoiceHelper.instance.SetPanGain(sn, angleVal, panVol);
            }
        }
    }

    /// <summary>
    /// In single-channel mode, a player with no lookup entry is ignored, and a repeated state is
    /// not resent. In multi-channel mode, every call is sent, and the state is recorded under the
    /// offset actor number.
    /// </summary>
    public void MuteThisRemoteUser(Photon.Realtime.Player thisPlayer, bool state) {
        // handle non-multi-channel voice chat as needed
        if (!AppManager.instance.multiChannelVoice) {
            string photonID = thisPlayer.UserId;
            if (photonAgoraLookup.ContainsKey(photonID)) {
                long agoraID = photonAgoraLookup[photonID];
                if (mutedAgoraIDs.ContainsKey(agoraID) && mutedAgoraIDs[agoraID] == state) {
                    return;
                }
                if (AgoraVoiceHelper.instance) {
                    AgoraVoiceHelper.instance.MuteRemoteUser((uint)agoraID, state);
                    mutedAgoraIDs[agoraID] = state;
                }
            }
        } else {
            // MultiChannel VC - ActorNum with Offset -> uint SN
            uint sn = (uint)(thisPlayer.ActorNumber + AgoraVoiceHelper.instance.actorNumOffset);
            if (AgoraVoiceHelper.instance) {
                AgoraVoiceHelper.instance.MuteRemoteUser(sn, state);
                mutedAgoraIDs[sn] = state;
            }
        }
    }

    // PUN2 callback for "Old" Local user (prior to updated RPC)
    public override void OnPlayerLeftRoom(Photon.Realtime.Player other) {
        // Stops the loop before editing the shared collections, then removes the leaving player's
        // mapping and cached mute state, so a later rejoin with the same ID is not skipped as
        // already muted. The loop restarts whether or not initialisation had run.
        if (runningPanGainCoroutine != null) {
            StopCoroutine(runningPanGainCoroutine);
            runningPanGainCoroutine = null;
        }
        okToGo = false;

        ClearMissingCurrentMembers();

        if (!AppManager.instance.multiChannelVoice) {
            if (photonAgoraLookup.ContainsKey(other.UserId)) {
                long agoraID = photonAgoraLookup[other.UserId];
                if (mutedAgoraIDs.ContainsKey(agoraID)) {
                    // agora SDK seems to unmutes users if they left, so ditch this...
                    mutedAgoraIDs.Remove(agoraID);
                }
                photonAgoraLookup.Remove(other.UserId);
            }
        }

        okToGo = true;
        runningPanGainCoroutine = StartCoroutine(UpdateGainPanRepeat());
    }

    /// <summary>
    /// In 2D mode a name is the prefix plus a zero-padded x index and then z index, so prefix "vc"
    /// with x 4 and z 12 gives "vc004012". In 1D mode the x index is unpadded, giving "vc4". The
    /// list is cleared each call and holds each name once.
    /// </summary>
    public void GetChannelPopulations(string prefix) {
        // for MultiChannel use only - finds unmasked 2D and 1D Channel Populations as needed
        populatedChannels.Clear();
        for (int i = 0; i < currentMembers.Count; i++) {
            if (currentMembers[i] != null && currentMembers[i].transform != null) {
                string channelName;
                if (AppManager.instance.is2dMultiChannel) {
                    string znums = string.Format("{0:000}", AgoraMultiChannelHelper.instance.GetZChannelIndexFor(currentMembers[i].transform));
                    string xnums = string.Format("{0:000}", AgoraMultiChannelHelper.instance.GetXChannelIndexFor(currentMembers[i].transform));
                    channelName = prefix + xnums + znums;
                } else { // is1dMultiChannel 
                    channelName = prefix + AgoraMultiChannelHelper.instance.GetXChannelIndexFor(currentMembers[i].transform);
                }
                if (!populatedChannels.Contains(channelName)) {
                    populatedChannels.Add(channelName);
                }
            }
        }
    }

    /// <summary>
    /// Reflects only the latest GetChannelPopulations call and needs an exact name match.
    /// </summary>
    public bool HasPeople(string channel) {
        return populatedChannels.Contains(channel);
    }

}
