// Jobs B1-B9: the avatar picker, staging, spawning, moving, syncing, switching space, private rooms,
// leaving and who is here.
using System.Linq;
using agora_gaming_rtc;
using Photon.Pun;
using StandIn.Backend;
using TMPro;
using UnityEngine;
using Xunit;
using Button = UnityEngine.UI.Button;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Walks a visitor from sign-in through staging into the networked spaces and checks rooms,
/// avatars, movement sync, switching space, private rooms, leaving, timeouts and the lists of who
/// is present. Tests first shape the server: remote config values through BackendServer, and
/// existing rooms and remote players through PhotonServer; the visitor then acts through clicks,
/// key presses and trigger events. Remote avatars come from PhotonServer.Instantiate, and their
/// movement is driven by sending sync packets built by Packet into a chosen interest group. Results
/// are read from the active scene, Photon's current room, toasts and the RPCs recorded in
/// PhotonServer.sent.
/// </summary>
public class RoomTests : VenueTest
{
    /// <summary>
    /// Me, Room and Avatar read the current objects on each use, so they stay correct across scene
    /// loads; Room is null while no room is joined.
    /// </summary>
    static GameObject Me => PlayerAnimationManager.instance.gameObject;
    static string Room => PhotonNetwork.CurrentRoom?.Name;
    /// <summary>
    /// The avatar on show is the first child of the holder object, and its name identifies the
    /// model.
    /// </summary>
    static string Avatar(string holder = "AvatarHolder") => Find(holder).transform.GetChild(0).name;

    static void Go()
    {
        // GO stays disabled until staging is ready, so pressing it earlier would do nothing.
        Until(() => Find("GoButton").GetComponent<Button>().interactable);
        Click("GoButton");
    }

    /// <summary>
    /// Arrival needs all three: the scene, the local avatar and a joined Photon room, since the
    /// scene can load before the room join completes.
    /// </summary>
    static void Arrive(string scene) =>
        Until(() => ActiveScene == scene && PlayerAnimationManager.instance != null && PhotonNetwork.CurrentRoom != null);

    /// <summary>The local avatar walks into (or out of) the zone.</summary>
    static void Enter(string zone, string message = "OnTriggerEnter")
    {
        // The character controller can appear a little after the avatar does, so the trigger is
        // sent only once it exists.
        Until(() => Me.GetComponent<CharacterController>() != null);
        Engine.Trigger(message, Find(zone).GetComponent<Collider>(), Me.GetComponent<CharacterController>());
    }

    /// <summary>
    /// The call-to-action button is clicked directly with null event data, as the prompt does not
    /// depend on the pointer.
    /// </summary>
    static void ClickCallToAction() => CTAHelper.instance.ButtonObject.GetComponent<Button>().OnPointerClick(null);

    /// <summary>A remote player joins the local player's room and their avatar appears at the position.</summary>
    static GameObject RemoteAvatar(string nickName, Vector3 position, string category = null)
    {
        // The category, when one is given, is passed as a custom property of the remote player.
        var player = PhotonServer.AddRemotePlayer(null, nickName, category == null ? null : new Hashtable { ["c"] = category });
        PhotonServer.Instantiate(player, "GARRANEXAvatars/" + Scenes.AvatarNames[0], position, Quaternion.identity);
        GameObject avatar = null;
        // The loop waits until the spawned PhotonView owned by that player exists; the assignment
        // inside the condition keeps the object for the return.
        Until(() => (avatar = Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.Owner == player)?.gameObject) != null);
        return avatar;
    }

    /// <summary>A sync packet as GARRANEXPlayerSyncScript builds it.</summary>
    static short[] Packet(Vector3 position, float speed, bool speaking)
    {
        // Each axis of the percent position is multiplied by 100 and rounded into a short, so
        // 12.345 becomes 1235; speed is stored times 100, so 1 becomes 100, and the last slot is 1
        // while speaking.
        var p = PercentPositionHelper.instance.GetPercentPosition(position);
        return new short[] { (short)Mathf.Round(p.x * 100), (short)Mathf.Round(p.y * 100), (short)Mathf.Round(p.z * 100), 900, (short)(speed * 100), 0, 0, (short)(speaking ? 1 : 0) };
    }

    /// <summary>Runs the seconds of game time in long frames.</summary>
    static void Fast(float seconds)
    {
        // Two-second frames let many minutes of game time pass in few frames, and the finally
        // block puts back the 0.02 s frame even when Run throws.
        Engine.frameTime = 2;
        try { Engine.Run(seconds); }
        finally { Engine.frameTime = 0.02f; }
    }

    [Fact]
    public void PickedOrSuggestedAvatarIsSpawnedAndKept()
    {
        SignIn("MEMBER-KEY-1");
        // No avatar name may be empty, or the picker could show a blank avatar.
        Assert.DoesNotContain("", AppManager.avatarNames);
        // Escape hides the help that the first visit shows, and keeps it hidden
        Engine.Step();
        Assert.NotNull(GameObject.Find("AvatarHelp"));
        // Escape is pressed twice to check that the second press does not bring the help back.
        for (int i = 0; i < 2; i++)
        {
            Input.Tap(KeyCode.Escape);
            Engine.Step();
            Assert.Null(GameObject.Find("AvatarHelp"));
        }
        Click("NextAvatarButton");
        // Half a second between the two Next presses gives the first change time to finish before
        // the second.
        Engine.Run(0.5f);
        Click("NextAvatarButton");
        GoAndBackWith(Avatar());
        Click("SuggestAvatarButton");
        GoAndBackWith(Avatar());

        // the avatar shown is the one spawned, and staging shows it again on coming back
        void GoAndBackWith(string avatar)
        {
            Go();
            Arrive(Scenes.Venue);
            // The spawned avatar carries the picked model's name, and after Back, staging shows
            // the same model again.
            Assert.Equal(avatar, Me.name);
            Click("BackButton");
            Until(() => ActiveScene == "StagingScene");
            Engine.Step();
            Assert.Equal(avatar, Avatar());
        }
    }

    [Fact]
    public void GoJoinsTheFirstDimensionWithRoom()
    {
        // With three players per dimension, room 1 already has 3 and is full, so GO takes room 2,
        // the first with space, rather than room 3, which has fewer players; the joiner makes room
        // 2's count 3.
        BackendServer.SetRemoteConfig("playersPerDimension", 3);
        PhotonServer.AddRoom("MainCourtDemo 1", 3, scene: Scenes.Venue);
        PhotonServer.AddRoom("MainCourtDemo 2", 2, scene: Scenes.Venue);
        PhotonServer.AddRoom("MainCourtDemo 3", 1, scene: Scenes.Venue);
        EnterVenue();
        Assert.Equal("MainCourtDemo 2", Room);
        Assert.Equal(3, PhotonNetwork.CurrentRoom.PlayerCount);
    }

    [Fact]
    public void GoIsRefusedWithoutAMicrophoneOrWhenTheRoomIsFull()
    {
        BackendServer.SetRemoteConfig("useDimensions", false);
        BackendServer.SetRemoteConfig("playersPerDimension", 2);
        PhotonServer.AddRoom("MainCourtDemo", 2, scene: Scenes.Venue);
        SignIn("MEMBER-KEY-1");
        // With no recording device GO is refused before any room is tried; with one, the single
        // room already holds 2 of 2 and GO is refused with that count in the toast.
        AgoraHost.recordingDevices = 0;
        Go();
        Assert.Equal("Please connect a microphone and try again", Toast);
        AgoraHost.recordingDevices = 1;
        Go();
        Assert.Equal("Too many concurrent users. Try later. 2:2", Toast);
        // Three seconds later the visitor is still in staging and GO is enabled again for another
        // try.
        Engine.Run(3);
        Assert.Equal("StagingScene", ActiveScene);
        Assert.True(Find("GoButton").GetComponent<Button>().interactable);
    }

    [Fact]
    public void StagingDisconnectsWhenTheVenueIsAtCapacity()
    {
        BackendServer.SetRemoteConfig("globalUserCap", 100);
        // Another room already holds all 100 of the global cap, so staging disconnects and GO
        // stays disabled.
        PhotonServer.AddRoom("Elsewhere", 100);
        SignIn("MEMBER-KEY-1");
        Until(() => Toast == "Disconnected. DisconnectByClientLogic");
        Assert.False(PhotonNetwork.IsConnected);
        Assert.False(Find("GoButton").GetComponent<Button>().interactable);
    }

    [Fact]
    public void SinglePlayerModeStaysInTheVenue()
    {
        SignIn("MEMBER-KEY-1");
        Until(() => Find("GoButton").GetComponent<Button>().interactable);
        Click("SinglePlayerButton");
        Until(() => ActiveScene == Scenes.Venue && PlayerAnimationManager.instance != null);
        // Thirty seconds on, single-player mode is still in the venue with no PhotonView on the
        // avatar, and the observer label shows.
        Engine.Run(30);
        Assert.Equal(Scenes.Venue, ActiveScene);
        Assert.Null(Me.GetComponent<PhotonView>());
        Assert.True(Find("ObserverModeLabel").activeSelf);

        Enter("HallPortal");
        ClickCallToAction();
        // Portals still work in single-player mode and lead to the hall.
        Until(() => ActiveScene == Scenes.Hall && PlayerAnimationManager.instance != null);
    }

    [Fact]
    public void AvatarsSpawnWithNameTagColourMarkerAndLayer()
    {
        EnterVenue();
        var tag = Me.transform.Find("playerNameObj").gameObject;
        Assert.Equal("Alex Tan", tag.GetComponentInChildren<TextMeshPro>(true).text);
        // The local player's own name tag is present but inactive; other players' tags are active.
        Assert.False(tag.activeSelf);
        // The tag colour comes from playerColorCodes for the player's category, which is First
        // Year for this member.
        Assert.Equal(AppManager.instance.playerColorCodes["First Year"], tag.GetComponent<SpeechIndicatorHelper>().backgroundSpriteR.color);
        Assert.Equal(LayerMask.NameToLayer("Player"), Me.layer);
        Assert.NotNull(Me.transform.Find("PlayerMarker(Clone)"));
        Assert.Same(Me.transform, ThirdPersonCamera.CameraController.instance.target);

        var other = RemoteAvatar("Bea Lim", new Vector3(3, 0, 3), "Staff");
        Engine.Run(1);
        Assert.Equal("First Year", PhotonNetwork.LocalPlayer.CustomProperties["c"]);
        var otherTag = other.transform.Find("playerNameObj").gameObject;
        var indicator = otherTag.GetComponent<SpeechIndicatorHelper>();
        Assert.True(otherTag.activeSelf);
        Assert.Equal("Bea Lim", otherTag.GetComponentInChildren<TextMeshPro>().text);
        Assert.Equal(AppManager.instance.playerColorCodes["Staff"], indicator.backgroundSpriteR.color);
        // The speech indicator is as wide as the name background plus indicatorPadding, so it
        // frames the name.
        Assert.Equal(indicator.backgroundSpriteR.size.x + indicator.indicatorPadding, indicator.speechIndicatorSpriteR.size.x);
        // Other players' avatars use the otherPlayer layer and are parented under OtherPlayers,
        // apart from the local avatar.
        Assert.Equal(LayerMask.NameToLayer("otherPlayer"), other.layer);
        Assert.Same(Find("OtherPlayers").transform, other.transform.parent);
        Assert.NotNull(other.transform.Find("OtherPlayerMarker(Clone)"));
    }

    [Fact]
    public void KeysWalkRunGestureDanceStandTeleportAndSwitchTheCamera()
    {
        EnterVenue();
        var animator = Me.GetComponent<Animator>();
        Input.SetAxis("Vertical", 1);
        Engine.Run(2);
        // Speed is about 1 for walking and about 2 with Shift held, checked to one decimal place.
        Assert.Equal(1f, animator.GetFloat("Speed"), 1);
        Input.Press(KeyCode.LeftShift);
        Engine.Run(2);
        Assert.Equal(2f, animator.GetFloat("Speed"), 1);
        Input.Release(KeyCode.LeftShift);
        Input.SetAxis("Vertical", 0);
        Engine.Run(3);

        Input.Tap(KeyCode.Alpha1);
        Engine.Step();
        Assert.Equal(1, animator.GetInteger("State"));
        // Gesture 1 returns to state 0 within 1.5 seconds on its own, while dance 3 is still on
        // after 0.6 seconds and ends only when 0 is pressed.
        Engine.Run(1.5f);
        Assert.Equal(0, animator.GetInteger("State"));
        Input.Tap(KeyCode.Alpha3);
        Engine.Run(0.6f);
        Assert.Equal(3, animator.GetInteger("State"));
        Input.Tap(KeyCode.Alpha0);
        Engine.Step();
        Assert.Equal(0, animator.GetInteger("State"));

        var camera = ThirdPersonCamera.CameraController.instance;
        Input.Tap(KeyCode.C);
        Engine.Step();
        // C switches the camera between a distance of -0.2 and 3, and a second press switches
        // back.
        Assert.Equal(-0.2f, camera.desiredDistance);
        Input.Tap(KeyCode.C);
        Engine.Step();
        Assert.Equal(3f, camera.desiredDistance);

        PlayerAnimationManager.instance.TeleportTo(new Vector3(20, 0, 5));
        // The teleport is expected to land exactly at the target after three frames.
        Engine.Steps(3);
        Assert.Equal(new Vector3(20, 0, 5), Me.transform.position);

        var fly = Find("FlyCamera").transform;
        float z = fly.position.z;
        Input.Press(KeyCode.LeftShift);
        Input.SetAxis("Vertical", 1);
        Engine.Steps(10);
        // With Shift held, ten frames move the fly camera 10 units along z, one unit per frame,
        // checked to three decimal places.
        Assert.Equal(z + 10, fly.position.z, 3);
    }

    [Fact]
    public void AutoTestModeGoesAndWalksByItselfUntilM()
    {
        SignIn("MEMBER-KEY-1");
        // Setting autoTest after sign-in makes the visitor go to the venue without pressing GO,
        // and input stays off while the avatar walks by itself; M gives input back.
        AppManager.instance.autoTest = true;
        Arrive(Scenes.Venue);
        Assert.False(PlayerAnimationManager.instance.processInputs);
        Engine.Run(8);
        Assert.NotEqual(0f, Me.GetComponent<Animator>().GetFloat("Speed"));
        Input.Tap(KeyCode.M);
        Engine.Step();
        Assert.True(PlayerAnimationManager.instance.processInputs);
    }

    [Fact]
    public void MovementIsSentAndRemoteAvatarsFollowTheirPacketsInTheirGroup()
    {
        EnterVenue();
        var sync = Find("SyncRPCHelper").GetComponent<PhotonView>();
        // Sent returns the packet of the last ReceiveDataIG sent to the given interest group.
        short[] Sent(byte group) => (short[])PhotonServer.sent.Last(r => r.method == "ReceiveDataIG" && r.group == group).args[0];
        Engine.Run(1.5f);
        // Only the three position values are compared, since speed and the other slots may differ.
        Assert.Equal(Packet(Me.transform.position, 0, false).Take(3), Sent(222).Take(3));

        var other = RemoteAvatar("Bea Lim", Vector3.zero);
        var bea = other.GetComponent<PhotonView>().Owner;
        PhotonServer.Rpc(bea, sync, "ReceiveDataIG", 222, Packet(new Vector3(10, 0, 20), 1, true));
        Engine.Run(0.5f);
        // Half a second after the packet, the remote avatar is somewhere between 3 and 7 on its
        // way from 0 to 10, so it moves there over time rather than jumping; a second later it has
        // arrived.
        Assert.InRange(other.transform.position.x, 3f, 7f);
        Engine.Run(1);
        Assert.True(Vector3.Distance(new Vector3(10, 0, 20), other.transform.position) < 0.05f);
        Assert.Equal(1f, other.GetComponent<Animator>().GetFloat("Speed"), 2);
        Assert.True(other.transform.Find("playerNameObj/SpeechIndicator").gameObject.activeSelf);

        // the stage zone talks in a group of its own, however many others arrive meanwhile
        int sentBefore = PhotonServer.sent.Count;
        Enter("StageZone");
        Engine.Step();
        // Entering the stage zone moves this client's sync traffic to group 5.
        Assert.Contains(PhotonServer.sent.Skip(sentBefore), r => r.group == 5);
        RemoteAvatar("Cal Ong", Vector3.zero);
        PhotonServer.Rpc(bea, sync, "ReceiveDataIG", 222, Packet(new Vector3(-10, 0, 0), 0, false));
        Engine.Run(1.5f);
        // A packet sent to group 222 no longer moves the avatar while the local player is in the
        // stage zone, even though another avatar has joined in the meantime; the same packet sent
        // to group 5 does.
        Assert.True(Vector3.Distance(new Vector3(10, 0, 20), other.transform.position) < 0.05f);
        PhotonServer.Rpc(bea, sync, "ReceiveDataIG", 5, Packet(new Vector3(-10, 0, 0), 0, false));
        Engine.Run(1.5f);
        Assert.True(Vector3.Distance(new Vector3(-10, 0, 0), other.transform.position) < 0.05f);
        Assert.False(other.transform.Find("playerNameObj/SpeechIndicator").gameObject.activeSelf);
        Enter("StageZone", "OnTriggerExit");
        Engine.Step();
        // Leaving the zone sends sync to group 222 again.
        Assert.Equal(222, PhotonServer.sent.Last().group);

        foreach (Transform prop in Find("NetworkedProps").transform)
        {
            // Every networked prop lets another player take ownership and syncs rotation.
            Assert.Equal(OwnershipOption.Takeover, prop.GetComponent<PhotonView>().OwnershipTransfer);
            Assert.True(prop.GetComponent<PhotonTransformView>().m_SynchronizeRotation);
        }
    }

    [Fact]
    public void PortalsAndSignsSwitchSpaceAndBringYouBackWhereYouLeft()
    {
        EnterVenue();
        var left = new Vector3(7, 0, -3);
        // The position the visitor leaves from is set first, so the return can be compared with
        // it.
        Me.transform.position = left;
        Enter("HallPortal");
        Assert.Equal("Go to the hall?", CTAHelper.instance.actionTextObject.text);
        ClickCallToAction();
        Arrive(Scenes.Hall);
        Assert.Equal("Hall 1", Room);

        Enter("CourtPortal");
        ClickCallToAction();
        Arrive(Scenes.Venue);
        Assert.Equal("MainCourtDemo 1", Room);
        // Coming back, the visitor stands 0.1 above that spot, facing a yaw of 180 degrees.
        Assert.True(Vector3.Distance(left + Vector3.up * 0.1f, Me.transform.position) < 0.01f);
        Assert.Equal(180f, Me.transform.eulerAngles.y, 1);

        // The hall sign goes straight to the hall on OnMouseUp, with no prompt to confirm.
        Find("HallSign").SendMessage("OnMouseUp");
        Arrive(Scenes.Hall);
        Assert.Equal("Hall 1", Room);
    }

    [Fact]
    public void AFullSpaceShowsTheCapacityMessage()
    {
        BackendServer.SetRemoteConfig("useDimensions", false);
        BackendServer.SetRemoteConfig("playersPerDimension", 2);
        PhotonServer.AddRoom("Hall", 2, scene: Scenes.Hall);
        EnterVenue();
        Enter("HallPortal");
        ClickCallToAction();
        // The hall is full at 2 of 2, so the visitor gets the capacity toast, leaves the current
        // room and rejoins the venue room, which has no number because dimensions are off.
        Until(() => Toast == "Too many concurrent users. Try later. 2:2");
        Assert.Equal(Scenes.Venue, ActiveScene);
        Assert.NotEqual("Hall", Room);
        Arrive(Scenes.Venue);
        Assert.Equal("MainCourtDemo", Room);
    }

    [Fact]
    public void AFailedJoinReturnsToTheLastSpace()
    {
        // Hall 1 exists but is closed, so the join fails and the visitor goes back to the venue
        // room they came from.
        PhotonServer.AddRoom("Hall 1", 1, isOpen: false, scene: Scenes.Hall);
        EnterVenue();
        Enter("HallPortal");
        ClickCallToAction();
        Until(() => Toast == "Oops. You can't join that space.");
        Arrive(Scenes.Venue);
        Assert.Equal("MainCourtDemo 1", Room);
    }

    [Fact]
    public void StartAPrivateRoomWithANewKey()
    {
        EnterVenue();
        Enter("PrivateRoomsDoor");
        Assert.Equal("A room of your own?", Find("ActionText1").GetComponent<TextMeshProUGUI>().text);
        Click("StartPrivateRoomButton");
        Arrive(Scenes.PrivateRoom);
        string key = Find("RoomIdInput").GetComponent<TMP_InputField>().text;
        // A new private room gets a five-character key, and its Photon room is named Pvt followed
        // by the key.
        Assert.Equal(5, key.Length);
        Assert.Equal("Pvt " + key, Room);
    }

    [Fact]
    public void JoinAPrivateRoomByKey()
    {
        PhotonServer.AddRoom("Pvt AB12C", 1, scene: Scenes.PrivateRoom);
        EnterVenue();
        Enter("PrivateRoomsDoor");
        // The typed key's surrounding spaces are trimmed, so " AB12C " joins Pvt AB12C and the
        // room then holds 2 players.
        Type("RoomKeyInput", " AB12C ");
        Click("JoinPrivateRoomButton");
        Arrive(Scenes.PrivateRoom);
        Assert.Equal("AB12C", Find("RoomIdInput").GetComponent<TMP_InputField>().text);
        Assert.Equal(2, PhotonNetwork.CurrentRoom.PlayerCount);
    }

    [Fact]
    public void AnEmptyOrUnknownKeyKeepsYouInTheLastSpace()
    {
        EnterVenue();
        Enter("PrivateRoomsDoor");
        // An empty key is refused locally with Invalid input; an unknown key is tried and fails
        // like a closed room.
        Click("JoinPrivateRoomButton");
        Assert.Equal("Invalid input", Toast);
        Type("RoomKeyInput", "NOPE1");
        Click("JoinPrivateRoomButton");
        Until(() => Toast == "Oops. You can't join that space.");
        Arrive(Scenes.Venue);
        Assert.Equal("MainCourtDemo 1", Room);
    }

    [Fact]
    public void BackLeavesTheRoomForStaging()
    {
        EnterVenue();
        Click("BackButton");
        Until(() => ActiveScene == "StagingScene");
        Assert.Null(PhotonNetwork.CurrentRoom);
        // Back leaves the room but keeps the Photon connection, so GO can join again straight
        // away.
        Assert.True(PhotonNetwork.IsConnected);
        Go();
        Arrive(Scenes.Venue);
    }

    [Theory]
    [InlineData(30, 30)]
    [InlineData(3, 20)]
    public void IdleVisitorsAreSentBackAfterTheKickoutTime(int configured, int minutes)
    {
        BackendServer.SetRemoteConfig("KickoutTimeMinutes", configured);
        EnterVenue();
        // For 20 minutes: 1140 s pass, W is pressed, then 1170 s and 28 s more, 1198 s since the
        // key, with the visitor still there; 3 s more, 1201 s, brings the toast, so the idle time
        // counts from the last key press.
        Fast(minutes * 60 - 60);
        Input.Tap(KeyCode.W);
        Engine.Step();
        Fast(minutes * 60 - 30);
        Engine.Run(28);
        Assert.Equal(Scenes.Venue, ActiveScene);
        Engine.Run(3);
        Assert.Equal("You seem to be asleep. Leaving the environment.", Toast);
        Until(() => ActiveScene == "StagingScene", 5);
    }

    [Fact]
    public void ALostRoomSendsTheVisitorBackToBase()
    {
        EnterVenue();
        // Dropping the connection should give the toast within 11 seconds and staging 5 seconds
        // after that.
        PhotonServer.Drop();
        Until(() => Toast == "Something went wrong. Heading back to base.", 11);
        Until(() => ActiveScene == "StagingScene", 5);
    }

    [Fact]
    public void ExitSaysByeAndQuits()
    {
        EnterVenue();
        Click("QuitButton");
        Assert.Equal("Bye bye!", Toast);
        // Quit shows its toast and asks the engine to quit.
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void MasterClientWidgetShowsAndTakesTheMasterRole()
    {
        // The widget shows only when masterWidget is set; the remote player created the room and
        // is master, so the not-master indicator shows first.
        Scenes.masterWidget = true;
        PhotonServer.AddRoom("MainCourtDemo 1", 1, scene: Scenes.Venue);
        EnterVenue();
        Engine.Step();
        Assert.True(Find("NotMasterIndicator").activeSelf);
        Click("BecomeMasterButton");
        Engine.Steps(2);
        Assert.True(PhotonNetwork.IsMasterClient);
        Assert.True(Find("IsMasterIndicator").activeSelf);
        Assert.Null(GameObject.Find("NotMasterIndicator"));
        Click("BecomeMasterButton");
        // A second press while already master only shows a toast.
        Assert.Equal("You're already the master!", Toast);
    }

    [Fact]
    public void PlayerCounterCrowdListToastsAndErrorsFollowWhoIsHere()
    {
        EnterVenue();
        Engine.Step();
        Assert.Equal(1, NetworkedPlayerCounter.instance.count);
        // With one player the standing crowd shows one figure; Bea makes both counts 2.
        Assert.Equal(1, StaticCrowdManager.instance.activeCount);
        var bea = RemoteAvatar("Bea Lim", Vector3.zero);
        Engine.Step();
        Assert.Equal("Bea Lim just entered.", Toast);
        Assert.Equal(2, NetworkedPlayerCounter.instance.count);
        Assert.Equal(2, Find("Environment").transform.Cast<Transform>().Count(t => t.name.StartsWith("Crowd") && t.gameObject.activeSelf));
        Click("ParticipantsButton");
        Engine.Step();
        string[] Names() => Find("ParticipantItems").GetComponentsInChildren<ParticipantItemScript>().Select(i => i.playerNameText.text).ToArray();
        // The participants list is ordered Alex Tan then Bea Lim and loses Bea three frames after
        // she leaves.
        Assert.Equal(new[] { "Alex Tan", "Bea Lim" }, Names());
        PhotonServer.SendErrorInfo("Too many requests");
        Engine.Step();
        // Photon error info reaches the visitor as a toast with a Multiplayer error prefix.
        Assert.Equal("Multiplayer error: Too many requests", Toast);
        PhotonServer.RemovePlayer(bea.GetComponent<PhotonView>().Owner);
        Engine.Steps(3);
        Assert.Equal(1, NetworkedPlayerCounter.instance.count);
        Assert.Equal(new[] { "Alex Tan" }, Names());
    }

    [Fact]
    public void ACrowdOfOthersCapsTheStandingCrowdAndBringsImpostersCloser()
    {
        EnterVenue();
        for (int i = 0; i < 111; i++)
            PhotonServer.Instantiate(PhotonServer.AddRemotePlayer(null, "Guest " + i), "GARRANEXAvatars/" + Scenes.AvatarNames[1], new Vector3(i % 10, 0, i / 10), Quaternion.identity);
        Engine.Steps(2);
        Assert.Equal(112, NetworkedPlayerCounter.instance.count);
        // With 112 players the standing crowd is capped at 10 figures.
        Assert.Equal(10, StaticCrowdManager.instance.activeCount);
        var lods = Find("OtherPlayers").transform.GetChild(0).GetComponent<LODGroup>();
        // The third LOD of other avatars switches at 0.06 of screen height when the crowd arrives
        // and at 0.10 ten seconds later.
        Assert.Equal(0.06f, lods.GetLODs()[2].screenRelativeTransitionHeight);
        Engine.Run(10);
        Assert.Equal(0.10f, lods.GetLODs()[2].screenRelativeTransitionHeight);
    }
}
