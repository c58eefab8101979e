// Jobs C4-C7: proximity voice, multi-channel voice, stage voice and push-to-talk, mute-all, the microphone
// check and the voice test screen.
using System.Linq;
using agora_gaming_rtc;
using Photon.Pun;
using StandIn.Backend;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Checks the voice features by reading back the state recorded by AgoraHost's engine after venue
/// entry, avatar movement, simulated key presses and button events. Remote creates a second
/// visitor: it adds a Photon player, spawns that player's avatar at an offset from the local
/// avatar, adds its Agora id to the current channel when there is one and publishes the id as
/// custom property "a", the same property the local client is checked to set. Tests then assert
/// per-user pan and gain, mute flags, the client role and per-cell channel entries. Many tests
/// begin with EnterWithVoice or EnterAuditorium, which wait for the engine to join before anything
/// is asserted.
/// </summary>
public class VoiceTests : VenueTest
{
    static IRtcEngine Voice => AgoraHost.engine;
    static Transform Me => PlayerAnimationManager.instance.transform;
    static string Room => PhotonNetwork.CurrentRoom.Name;
    /// <summary>
    /// Transform.Find also finds inactive children, so the button can be checked while it is
    /// hidden.
    /// </summary>
    static GameObject PTT => Find("VoiceBar").transform.Find("PTTButton").gameObject;

    /// <summary>Another visitor standing at an offset from the local one, who joins the voice channel and puts
    /// their Agora id on their Photon player, as their client would.</summary>
    static GameObject Remote(uint agoraId, Vector3 offset)
    {
        var player = PhotonServer.AddRemotePlayer(null, "Visitor " + agoraId);
        PhotonServer.Instantiate(player, "GARRANEXAvatars/" + Scenes.AvatarNames[0], Me.position + offset, Quaternion.identity);
        // The Agora user is added only when a channel exists, while the id is set on the Photon
        // player either way.
        if (Voice.channel != null) AgoraHost.AddRemoteUser(Voice.channel, agoraId);
        // The id is stored as a long under "a", the same form the local player's own id is
        // compared against.
        player.SetCustomProperties(new Hashtable { { "a", (long)agoraId } });
        Engine.Steps(2);
        // Returns the spawned avatar, found by its PhotonView owner.
        return Object.FindObjectsOfType<PhotonView>().First(v => v.Owner == player).gameObject;
    }

    /// <summary>Enters the venue and waits until the voice chat is on (the push-to-talk button shows).</summary>
    static void EnterWithVoice()
    {
        EnterVenue();
        Until(() => Voice != null && Voice.joined && PTT.activeInHierarchy);
    }

    static void Speak(bool on)
    {
        // Space is push-to-talk, and the frame step lets the key change be read.
        if (on) Input.Press(KeyCode.Space);
        else Input.Release(KeyCode.Space);
        Engine.Step();
    }

    /// <summary>
    /// The handler is called directly on pointer-up, which is the event that toggles mute-all.
    /// </summary>
    static void MuteAllClicked() => Find("MuteOthersButton").GetComponent<GlobalVoiceMuteScript>().OnPointerUp(new PointerEventData());

    [Fact]
    public void ProximityVoiceJoinsTheRoomChannelAndHearsByDistance()
    {
        EnterVenue();
        Until(() => Voice != null && Voice.joined);
        Assert.Equal(Room, Voice.channel);
        // The microphone starts muted until push-to-talk is held.
        Assert.True(Voice.localAudioMuted);
        Engine.Steps(2);
        // After two frames the local Agora uid has been published on the Photon player as a long
        // under "a".
        Assert.Equal((long)Voice.uid, PhotonNetwork.LocalPlayer.CustomProperties["a"]);

        var near = Remote(2001, new Vector3(0, 0, 5));
        Until(() => Voice.voicePositions.ContainsKey(2001));
        // Five units straight ahead gives pan 0 and gain 75.
        Assert.Equal((0.0, 75.0), Voice.voicePositions[2001]);
        Assert.False(Voice.remoteAudioMuted[2001] || Voice.allRemoteAudioMuted);

        near.transform.position = Me.position + new Vector3(0, 0, 12);
        // Moving the visitor to 12 units away mutes that user.
        Until(() => Voice.remoteAudioMuted[2001]);

        Input.Tap(KeyCode.K);
        // Tapping K shows a toast that reports the token time.
        Until(() => Toast.StartsWith("TOKEN time = "));
    }

    [Fact]
    public void VolumeAndPanFollowTheFalloffCurveAndMuteOutOfRangeOrOnAnotherFloor()
    {
        // The remote config switch turns off the fall-off curve, so gain is flat at 100 inside the
        // radius.
        BackendServer.SetRemoteConfig("noFalloffCurve", true);
        EnterWithVoice();
        // fall-off radius 10 (remote config), no curve: full gain within it; pan from the angle
        Remote(2001, new Vector3(0, 0, 5));
        Remote(2002, new Vector3(6, 0, 0));
        Remote(2003, new Vector3(-3, 0, -3));
        // Eleven units lies past the radius of 10.
        Remote(2004, new Vector3(0, 0, 11));
        // A height of 2.5 counts as another floor, so this user is muted although close
        // horizontally.
        Remote(2005, new Vector3(2, 2.5f, 0));
        Engine.Run(2);
        var p = Voice.voicePositions;
        Assert.Equal((0, 100), (p[2001].pan, System.Math.Round(p[2001].gain, 3)));
        Assert.Equal((1, 100), (p[2002].pan, System.Math.Round(p[2002].gain, 3)));
        // Directly ahead gives pan 0, directly right gives 1, and behind-left at (-3, 0, -3) gives
        // -0.5.
        Assert.Equal((-0.5, 100), (System.Math.Round(p[2003].pan, 3), System.Math.Round(p[2003].gain, 3)));
        // Users out of range or on another floor get no position entry and are muted instead.
        Assert.False(p.ContainsKey(2004) || p.ContainsKey(2005));
        Assert.Equal(new[] { false, false, false, true, true }, new uint[] { 2001, 2002, 2003, 2004, 2005 }.Select(u => Voice.remoteAudioMuted[u]));
    }

    [Fact]
    public void SpeakingIndicatorFollowsTheSpeechDetector()
    {
        EnterWithVoice();
        var other = Remote(2001, new Vector3(0, 0, 3));
        var indicator = other.GetComponentInChildren<SpeechIndicatorHelper>().speechIndicatorSpriteR.gameObject;

        // In the engine's volume reports, uid 0 is the local user, and a volume of 100 counts as
        // speech.
        AgoraHost.SetVolume(0, 100);
        Engine.Run(1);
        Assert.False(SpeechDetector.instance.isSpeaking); // the microphone is closed until push-to-talk
        Speak(true);
        Assert.False(Voice.localAudioMuted);
        Until(() => SpeechDetector.instance.isSpeaking);
        PhotonServer.sent.Clear();
        Until(() => PhotonServer.sent.Any(r => r.method == "ReceiveDataIG"));
        // Slot 7 of the sync packet is the speaking flag, which is 1 while talking, and clearing
        // the record first makes this a fresh packet.
        Assert.Equal(1, ((short[])PhotonServer.sent.Last(r => r.method == "ReceiveDataIG").args[0])[7]);
        // A volume of 5 ends speaking, and 100 brings it back.
        AgoraHost.SetVolume(0, 5);
        Until(() => !SpeechDetector.instance.isSpeaking);
        AgoraHost.SetVolume(0, 100);
        Until(() => SpeechDetector.instance.isSpeaking);
        Speak(false);
        Assert.True(Voice.localAudioMuted);
        // Releasing space mutes the microphone, and speaking stops within the given wait.
        Until(() => !SpeechDetector.instance.isSpeaking, 2);

        // the other visitor's packets light and clear the indicator over their avatar
        var view = Find("SyncRPCHelper").GetComponent<PhotonView>();
        var sender = other.GetComponent<PhotonView>().Owner;
        var pos = PercentPositionHelper.instance.GetPercentPosition(other.transform.position) * 100;
        // The packet carries the position as percent values times 100 in its first three slots,
        // then four zeros, then the speaking flag.
        short[] Packet(short speaking) => new short[] { (short)pos.x, (short)pos.y, (short)pos.z, 0, 0, 0, 0, speaking };
        PhotonServer.Rpc(sender, view, "ReceiveDataIG", GARRANEXPlayerSyncScript.defaultInterestGroup, Packet(1));
        Until(() => indicator.activeSelf);
        PhotonServer.Rpc(sender, view, "ReceiveDataIG", GARRANEXPlayerSyncScript.defaultInterestGroup, Packet(0));
        Until(() => !indicator.activeSelf);
    }

    [Fact]
    public void MultiChannelVoiceJoinsTheChannelOfTheVisitorsCellAndFollowsOnMoving()
    {
        Launch("RecommendedSpecs");
        // Turned on before entering, so the venue uses per-cell channels.
        AppManager.instance.multiChannelVoice = true;
        EnterVenue();
        // cells of 20 from x = -100: the visitor at x = 10 stands in cell 6
        Me.position = new Vector3(10, 0, 10);
        Until(() => Voice != null && Voice.channels.TryGetValue(Room + "6", out var c) && c.joined && c.published);
        var first = Voice.channels[Room + "6"];
        // In a cell channel the uid is the actor number plus 100.
        Assert.Equal((uint)PhotonNetwork.LocalPlayer.ActorNumber + 100, first.uid);

        // Moving 25 to x = 35 gives (35 + 100) / 20 = 6.75, which is cell 7, and the old channel
        // is left and unpublished.
        Me.position += new Vector3(25, 0, 0);
        Until(() => Voice.channels.TryGetValue(Room + "7", out var c) && c.joined && c.published);
        Assert.False(first.joined || first.published);
    }

    [Fact]
    public void TwoDimensionalChannelsJoinPeopledNeighbourCellsOnly()
    {
        Launch("RecommendedSpecs");
        AppManager.instance.multiChannelVoice = AppManager.instance.is2dMultiChannel = true;
        EnterVenue();
        Me.position = new Vector3(10, 0, 10);
        // Names pad the x and z cell numbers to three digits each: (10, 10) is cell 006006, east
        // at x = 30 is 007006 and x = 70 is 009006.
        string mine = Room + "006006", east = Room + "007006", far = Room + "009006";
        Until(() => Voice != null && Voice.channels.TryGetValue(mine, out var c) && c.published);
        // An id of 0 only places avatars: the peopled neighbour cell is joined to listen but not
        // published, and the cell two over is not joined though someone stands in it.
        var neighbour = Remote(0, new Vector3(20, 0, 0));
        Remote(0, new Vector3(60, 0, 0));
        Until(() => Voice.channels.TryGetValue(east, out var c) && c.joined);
        Engine.Run(2);
        Assert.False(Voice.channels[east].published);
        Assert.False(Voice.channels.ContainsKey(far));

        // Moving the neighbour 40 along z to z = 50 puts it in row 8, which empties the east cell
        // so it is left, while the own cell stays joined and published.
        neighbour.transform.position += new Vector3(0, 0, 40);
        Until(() => !Voice.channels[east].joined);
        Assert.True(Voice.channels[mine].joined && Voice.channels[mine].published);
    }

    /// <summary>Walks through the main court's door into the auditorium and waits for its voice channel.</summary>
    static void EnterAuditorium()
    {
        EnterWithVoice();
        // Fires the door's trigger with the local avatar's collider.
        Engine.Trigger("OnTriggerEnter", Find("AuditoriumDoor").GetComponent<Collider>(), Me.GetComponent<Collider>());
        Until(() => ActiveScene == Scenes.Auditorium && Voice != null && Voice.joined);
    }

    [Fact]
    public void StageMakesTheVisitorABroadcasterWithPushToTalk()
    {
        EnterAuditorium();
        // The auditorium uses the live-broadcasting profile, joins as audience and uses the room
        // channel.
        Assert.Equal((CHANNEL_PROFILE.CHANNEL_PROFILE_LIVE_BROADCASTING, CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE), (Voice.channelProfile, Voice.role));
        Assert.Equal(Room, Voice.channel);
        Engine.Run(1);
        // The audience gets no push-to-talk button.
        Assert.False(PTT.activeSelf);

        Click("GoToStageButton");
        Until(() => Voice.role == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER && PTT.activeSelf);
        Assert.Equal("Hold space to broadcast your voice!", Toast);
        // Becoming a broadcaster still keeps the microphone muted until space is held.
        Assert.True(Voice.localAudioMuted);
        Speak(true);
        Assert.False(Voice.localAudioMuted);
        Speak(false);
        Assert.True(Voice.localAudioMuted);

        // The seat button appears only after a delay, so the test waits for it.
        Until(() => GameObject.Find("TakeASeatButton") != null);
        Click("TakeASeatButton");
        Until(() => Voice.role == CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE && !PTT.activeSelf);
    }

    [Fact]
    public void StageZoneGivesTheRoleAndPushToTalkOnEnteringAndTakesThemOnLeaving()
    {
        EnterAuditorium();
        Click("GoToStageButton");
        Until(() => Voice.role == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER && GameObject.Find("TakeASeatButton") != null);
        var stage = Find("Stage").GetComponent<Collider>();
        var avatar = Me.GetComponent<Collider>();

        // Leaving the stage collider drops the role to audience, toasts "Voice muted" and hides
        // push-to-talk, and entering again restores them.
        Engine.Trigger("OnTriggerExit", stage, avatar);
        Until(() => Voice.role == CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE && Toast == "Voice muted");
        Assert.False(PTT.activeSelf);
        Assert.True(Voice.localAudioMuted);

        Engine.Trigger("OnTriggerEnter", stage, avatar);
        Until(() => Voice.role == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER && PTT.activeSelf);
        Speak(true);
        Assert.False(Voice.localAudioMuted);
    }

    [Fact]
    public void MuteAllSilencesEveryVoiceAndUnmuteRestoresThem()
    {
        EnterWithVoice();
        Remote(2001, new Vector3(0, 0, 3));
        Until(() => Voice.voicePositions.ContainsKey(2001));
        MuteAllClicked();
        // The first click mutes all remote audio, toasts and shows the muted icon, and the second
        // click undoes it.
        Assert.True(Voice.allRemoteAudioMuted);
        Assert.Equal("Muting other voices", Toast);
        Assert.True(Find("MuteOthersButton").transform.Find("MutedIcon").gameObject.activeSelf);
        MuteAllClicked();
        Assert.False(Voice.allRemoteAudioMuted);
        Assert.Equal("Unmuting other voices", Toast);
    }

    [Fact]
    public void VoiceTestScreenJoinsMutesAndLeaves()
    {
        // Loads the voice test scene directly, without entering the venue.
        UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.VoiceTest);
        Engine.Steps(2);
        // The channel name is trimmed, so " lobby " joins "lobby".
        Find("ChannelNameInput").GetComponent<InputField>().text = " lobby ";
        Click("JoinButton");
        Until(() => Voice.joined);
        Assert.Equal("lobby", Voice.channel);
        Assert.StartsWith("joinChannel callback uid: ", Find("ShownMessage").GetComponent<Text>().text);

        Click("MuteButton");
        // Mute disables local audio and relabels the button Unmute, and leaving re-enables audio
        // and resets the label.
        Assert.False(Voice.localAudioEnabled);
        Assert.Equal("Unmute", Find("MuteLabel").GetComponent<Text>().text);
        Click("LeaveButton");
        Until(() => Find("ShownMessage").GetComponent<Text>().text.StartsWith("onLeaveChannel callback"));
        Assert.True(Voice.localAudioEnabled);
        Assert.Equal("Mute", Find("MuteLabel").GetComponent<Text>().text);
    }
}
