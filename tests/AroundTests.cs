// Jobs E1-E10: around the venue.
using System.Linq;
using CodeStage.AntiCheat.Storage;
using Photon.Pun;
using ThirdPersonCamera;
using TMPro;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Walks the avatar through the venue scene after sign-in, checking what each place and control
/// does. Tests send trigger-zone and mouse messages by hand and press simulated keys. They then
/// read toasts, visible UI, animator states, camera and quality settings, crash metadata and saved
/// prefs. Arrive brings each test into a started venue. NextRunIntoVenue resets the engine and
/// re-enters through the stored sign-in, so tests can check what lasts between runs: medals, the
/// survey offer and HD mode. Tests that change a static or the backend URL put it back in finally,
/// so later tests start from the defaults.
/// </summary>
public class AroundTests : VenueTest
{
    static GameObject Player => PlayerAnimationManager.instance.gameObject;
    static Animator PlayerAnimator => Player.GetComponent<Animator>();
    /// <summary>
    /// GameObject.Find only returns active objects, so this also tells whether a panel is currently
    /// shown.
    /// </summary>
    static bool Showing(string name) => GameObject.Find(name) != null;
    static string Text(string name) => Find(name).GetComponent<TMP_Text>().text;
    /// <summary>
    /// Compares by distance rather than exact equality; for example, within 3 accepts a teleport
    /// landing up to 3 units from its spawn point.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float within = 1e-3f) =>
        Assert.True(Vector3.Distance(expected, actual) < within, $"{actual} is not within {within} of {expected}");

    /// <summary>Into the venue, and on until the scene's objects and the avatar have started.</summary>
    static void Arrive()
    {
        EnterVenue();
        Engine.Steps(2);
    }

    /// <summary>The local avatar walks into (or out of) a trigger zone.</summary>
    static void Walk(string message, string zone) =>
        Engine.Trigger(message, Find(zone).GetComponent<Collider>(), Player.GetComponent<CharacterController>());

    /// <summary>A mouse message on a 3D object under the pointer (OnMouseEnter, OnMouseDown, OnMouseUp), as the engine sends it.</summary>
    static void Mouse(string obj, string message) => Find(obj).SendMessage(message);

    static void DoubleClick(string obj)
    {
        Mouse(obj, "OnMouseUp");
        // The two mouse-ups are five steps apart; these must fall within the double-click window,
        // which is under 0.36 s in the next-but-three test.
        Engine.Steps(5);
        Mouse(obj, "OnMouseUp");
    }

    /// <summary>The next run of the program: the same data folder, signed in from the stored token, into the venue.</summary>
    static void NextRunIntoVenue()
    {
        Engine.Reset();
        Scenes.Register();
        Launch("StagingScene");
        // Waits for the Go button to become interactable before clicking, then for both the venue
        // scene and the avatar's animation manager.
        Until(() => Find("GoButton").GetComponent<Button>().interactable);
        Click("GoButton");
        Until(() => ActiveScene == Scenes.Venue && PlayerAnimationManager.instance != null);
        Engine.Steps(2);
    }

    // ---- E1 quests, badges and mementos ----

    [Fact]
    public void EnteringTheGardenCompletesItsQuestOnce()
    {
        Arrive();
        Assert.Equal("Singapore", Text("MementoTitle"));
        Assert.Same(Resources.Load("mementos/Singapore"), Find("MementoImage").GetComponent<Image>().sprite);
        // At the start the Singapore memento shows and no tasks are done.
        Assert.Equal("0", Text("TaskCount"));

        Walk("OnTriggerEnter", "GardenZone");
        Assert.Equal("You found the secret garden!", Toast);
        Assert.Equal("1", Text("TaskCount"));
        Assert.Equal(TaskBadgeManager.instance.activeColor, Find("Badge_garden").GetComponent<TaskBadgeScript>().badgeImage.color);
        // The completion effect is spawned at the player's position.
        Assert.Equal(Player.transform.position, Find("TaskCompletedEffect(Clone)").transform.position);

        Walk("OnTriggerExit", "GardenZone");
        Walk("OnTriggerEnter", "GardenZone");
        // Leaving and re-entering, then 4 more seconds, leaves the count at 1 and makes no second
        // effect. One task does not bring up the medal.
        Engine.Run(4);
        Assert.Equal("1", Text("TaskCount"));
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "TaskCompletedEffect(Clone)");
        Assert.False(Showing("MedalContent"));
    }

    [Fact]
    public void BorrowingAndReturningTheBookEarnsTheMedalKeptAcrossRuns()
    {
        Arrive();
        Walk("OnTriggerEnter", "ReturnDesk");
        // The return desk offers nothing until a book has been borrowed.
        Assert.False(Showing("CTAContent"));

        Walk("OnTriggerEnter", "IDCardDesk");
        Assert.Equal("Collect your student ID card", Text("CTAText"));
        Click("CTAButton");
        Assert.Equal("You collected your ID card!", Toast);
        Assert.False(Showing("CTAContent"));

        Walk("OnTriggerEnter", "BorrowDesk");
        Assert.Equal("Borrow", Text("CTAButtonText"));
        Click("CTAButton");
        Assert.Equal("You borrowed a book!", Toast);
        Walk("OnTriggerExit", "BorrowDesk");
        Walk("OnTriggerEnter", "BorrowDesk");
        // Once the book is borrowed, the borrow desk offers nothing on re-entry.
        Assert.False(Showing("CTAContent"));

        Walk("OnTriggerEnter", "GardenZone");
        Walk("OnTriggerEnter", "ReturnDesk");
        Assert.Equal("Return your book?", Text("CTAText"));
        Click("CTAButton");
        Assert.Equal("Yay! You completed a quest!", Toast);
        Assert.Equal("3", Text("TaskCount"));
        Assert.False(Showing("MedalContent"));
        // The medal is not shown at once; it appears after about 3 seconds.
        Engine.Run(3.1f);
        Assert.True(Showing("MedalContent"));

        NextRunIntoVenue();
        Engine.Run(4);
        // The next run keeps the count of 3 and does not show the medal again by itself; the
        // quests button opens it.
        Assert.Equal("3", Text("TaskCount"));
        Assert.False(Showing("MedalContent"));
        Click("QuestsButton");
        Assert.True(Showing("MedalContent"));
    }

    [Fact]
    public void TheBookIsNotLentOnTheKidsLevel()
    {
        Arrive();
        // myLevel is static and outlives the test, so it is reset to 0 in finally. At level 2 the
        // borrow desk shows no call to action.
        GARRANEXGameManager.myLevel = 2;
        try
        {
            Walk("OnTriggerEnter", "BorrowDesk");
            Assert.False(Showing("CTAContent"));
        }
        finally { GARRANEXGameManager.myLevel = 0; }
    }

    // ---- E2 calls to action and info prompts ----

    [Fact]
    public void ZonesShowTheirCallToActionAndPromptUntilLeft()
    {
        Arrive();
        Assert.False(Showing("CTAContent"));
        Walk("OnTriggerEnter", "WelcomeDesk");
        // The welcome desk's button opens the expanded map, and leaving the zone hides the call to
        // action.
        Assert.Equal("Welcome to the campus! Need a map?", Text("CTAText"));
        Click("CTAButton");
        Assert.True(Showing("ExpandedMap"));
        Walk("OnTriggerExit", "WelcomeDesk");
        Assert.False(Showing("CTAContent"));

        Walk("OnTriggerEnter", "DanceFloorZone");
        // The dance floor shows a call to action with no button.
        Assert.True(Showing("CTAContent"));
        Assert.False(Showing("CTAButton"));

        Walk("OnTriggerEnter", "HistoryZone");
        Assert.StartsWith("The old courthouse", Text("InfoPromptText"));
        Walk("OnTriggerExit", "HistoryZone");
        Assert.False(Showing("InfoPromptCanvas"));

        var door = Find("LibraryDoor").GetComponent<Collider>();
        Walk("OnTriggerEnter", "LibraryEntrance");
        // The door's collider is off while the avatar is inside the entrance zone and back on
        // after it leaves.
        Assert.False(door.enabled);
        Walk("OnTriggerExit", "LibraryEntrance");
        Assert.True(door.enabled);
    }

    // ---- E3 getting around ----

    [Fact]
    public void DoubleClickingTheDoorTeleportsAndTheMapsFollow()
    {
        // doubleClickNavDone is static, so it is cleared first so that this test can see the
        // double click set it.
        AppManager.doubleClickNavDone = false;
        Arrive();
        Mouse("LibraryDoor", "OnMouseEnter");
        Assert.Equal("Library (Double-click to teleport)", Text("TooltipText"));
        DoubleClick("LibraryDoor");
        Engine.Steps(3);
        var spawn = Find("LibrarySpawn").transform;
        Near(spawn.position, Player.transform.position, 3);
        // The teleport lands within 3 units of the spawn point and takes on its rotation exactly.
        Assert.True(spawn.rotation == Player.transform.rotation);
        Assert.False(Showing("Tooltip"));
        Assert.True(AppManager.doubleClickNavDone);
        var minimap = Find("MinimapCam").transform.position;
        // The minimap camera follows the player in x and z at a fixed height of 100.
        Assert.Equal((Player.transform.position.x, 100f, Player.transform.position.z), (minimap.x, minimap.y, minimap.z));

        Click("GardenLocationButton");
        Engine.Steps(3);
        Near(Find("GardenSpot").transform.position, Player.transform.position, 3);

        Click("MapButton");
        Click("MapLibraryPin");
        Assert.Equal("Teleporting...", Toast);
        Engine.Steps(3);
        // The map pin teleports closer, within 1.5 units. The expanded map stays open for the trip
        // and closes within 2 seconds.
        Near(spawn.position, Player.transform.position, 1.5f);
        Assert.True(Showing("ExpandedMap"));
        Engine.Run(2);
        Assert.False(Showing("ExpandedMap"));
    }

    [Fact]
    public void ASecondClickWithinThreeTenthsOfASecondIsADoubleClick()
    {
        Arrive();
        DoubleClick("NoticeBoard");
        Engine.Run(1);
        // A double click on the board opens the map and suppresses its single-click prompt.
        Assert.True(Showing("ExpandedMap"));
        Assert.False(Showing("InfoPromptCanvas"));

        Find("ExpandedMap").SetActive(false);
        Mouse("NoticeBoard", "OnMouseUp");
        // A single click acts only after the double-click window: the prompt is absent at 0.26 s
        // and present by 0.36 s.
        Engine.Run(0.26f);
        Assert.False(Showing("InfoPromptCanvas"));
        Engine.Run(0.1f);
        Assert.Equal("Orientation talk at 3 pm in the auditorium.", Text("InfoPromptText"));

        Find("InfoPromptCanvas").SetActive(false);
        Mouse("NoticeBoard", "OnMouseUp");
        Engine.Run(0.4f);
        // Two clicks 0.4 s apart count as two single clicks, so the prompt shows and the map does
        // not.
        Mouse("NoticeBoard", "OnMouseUp");
        Engine.Run(0.4f);
        Assert.True(Showing("InfoPromptCanvas"));
        Assert.False(Showing("ExpandedMap"));
    }

    [Fact]
    public void DoubleClickingASeatSitsAndZeroStands()
    {
        Arrive();
        var chair = Find("AudiChair2");
        Mouse("AudiChair2", "OnMouseEnter");
        Assert.Equal("ChairHighlight", chair.GetComponent<Renderer>().material.name);
        DoubleClick("AudiChair2");
        Engine.Run(1.5f);
        var stage = Find("AudiStage").transform.position;
        // Sitting places the avatar half a unit from the chair toward the stage. For example, with
        // the stage 10 units ahead of the chair, the avatar ends 0.5 units ahead of the chair.
        Near(chair.transform.position + (stage - chair.transform.position).normalized * 0.5f, Player.transform.position);
        Assert.Equal(13, PlayerAnimator.GetInteger("State"));
        Assert.Equal("Click + drag to look around. Hit Zero to stand.", Toast);
        // Seated, the camera pulls in to 1.2 units; standing puts it back to 3.
        Assert.Equal(1.2f, CameraController.instance.desiredDistance);

        UnityEngine.Input.Tap(KeyCode.Alpha0);
        Engine.Step();
        Assert.Equal(0, PlayerAnimator.GetInteger("State"));
        Assert.Equal(3, CameraController.instance.desiredDistance);

        Mouse("AudiChair2", "OnMouseExit");
        Assert.NotEqual("ChairHighlight", chair.GetComponent<Renderer>().material.name);
        Mouse("Bench", "OnMouseEnter");
        // The bench's highlight is a separate object shown on hover, not a material swap as on the
        // chair.
        Assert.True(Showing("BenchHighlight"));
        DoubleClick("Bench");
        Engine.Run(1.5f);
        Near(Find("BenchSeat").transform.position, Player.transform.position);
        Assert.Equal(13, PlayerAnimator.GetInteger("State"));

        // a seat with a pose of its own: no dancing on it, and Zero, walking off or a teleport stands up to the third-person camera
        Find("Bench").GetComponent<GenericSeatHelper>().targetAnimState = 14;
        var standUps = new System.Action[]
        {
            () => UnityEngine.Input.Tap(KeyCode.Alpha0),
            () => UnityEngine.Input.SetAxis("Vertical", 1),
            () => Click("GardenLocationButton"),
        };
        foreach (var standUp in standUps)
        {
            DoubleClick("Bench");
            Engine.Run(1.5f);
            UnityEngine.Input.Tap(KeyCode.Alpha3);
            Engine.Run(0.6f);
            Assert.Equal(14, PlayerAnimator.GetInteger("State"));
            standUp();
            Engine.Steps(3);
            Assert.Equal(0, PlayerAnimator.GetInteger("State"));
            Assert.Equal(3, CameraController.instance.desiredDistance);
            // The vertical axis is reset after each round, so the next round's sit is not
            // cancelled by walking.
            UnityEngine.Input.SetAxis("Vertical", 0);
        }
    }

    [Fact]
    public void TheMinimapZoomStaysWithinItsLimits()
    {
        Arrive();
        var cam = Find("MinimapCam").GetComponent<Camera>();
        for (int i = 0; i < 5; i++) Click("ZoomInButton");
        // Five zoom-ins and ten zoom-outs are enough clicks to reach each end, so the size stops
        // at 10 and at 50.
        Assert.Equal(10, cam.orthographicSize);
        for (int i = 0; i < 10; i++) Click("ZoomOutButton");
        Assert.Equal(50, cam.orthographicSize);
    }

    // ---- E4 draggable objects ----

    [Fact]
    public void DraggingAnObjectTakesItOverAndHoldsTheCamera()
    {
        Arrive();
        var other = PhotonServer.AddRemotePlayer(null, "Sam");
        // A remote master owns the ball at first, so the test can see the drag take ownership.
        PhotonNetwork.SetMasterClient(other);
        Engine.Step();
        var ball = Find("DraggableBall");
        var view = ball.GetComponent<PhotonView>();
        Assert.Equal(other, view.Owner);

        // the third-person camera looks down at the floor from behind the avatar (its stand-in doesn't move it)
        var cam = Camera.main.transform;
        cam.position = new Vector3(0, 6, -8);
        cam.rotation = Quaternion.Euler(35, 0, 0);
        var camRotation = cam.rotation;
        // The mouse is at the screen centre, so the pointer ray meets the floor in front of the
        // camera.
        UnityEngine.Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f);
        UnityEngine.Input.Press(KeyCode.Mouse0);
        UnityEngine.Input.SetAxis("Mouse X", 1);
        ball.GetComponent<IPointerDownHandler>().OnPointerDown(new PointerEventData());
        Assert.Equal("GrabbedCursorSD", Cursor.current.name);
        Mouse("DraggableBall", "OnMouseDown");
        Engine.Step();
        Assert.Equal(PhotonNetwork.LocalPlayer, view.Owner);
        var start = ball.transform.position;
        UnityEngine.Input.mousePosition += new Vector3(400, 0);
        Engine.Step();
        // Moving the mouse 400 px right moves the ball over a unit in x at the same height. The
        // camera keeps its rotation despite the Mouse X input.
        Assert.True(ball.transform.position.x > start.x + 1);
        Assert.Equal(start.y, ball.transform.position.y, 3);
        Assert.True(camRotation == cam.rotation);

        UnityEngine.Input.Release(KeyCode.Mouse0);
        Engine.Step();
        var dropped = ball.transform.position;
        UnityEngine.Input.mousePosition += new Vector3(200, 0);
        UnityEngine.Input.Press(KeyCode.Mouse0);
        Engine.Step();
        // After release, a new press elsewhere leaves the ball where it was dropped, and the
        // camera turns with Mouse X again.
        Assert.Equal(dropped, ball.transform.position);
        Assert.False(camRotation == cam.rotation);
    }

    // ---- E5 bots ----

    [Fact]
    public void BotsGreetVisitorsAndDance()
    {
        Arrive();
        var greeter = Find("GreeterBot");
        var rotation = greeter.transform.rotation;
        // The avatar is placed 3 units along +x, so the greeter turning to face it gives a forward
        // of about Vector3.right.
        Player.transform.position = greeter.transform.position + new Vector3(3, 0, 0);
        Walk("OnTriggerEnter", "GreeterBot");
        Engine.Step();
        Assert.Equal(1, greeter.GetComponent<Animator>().GetInteger("State"));
        Near(Vector3.right, greeter.transform.forward);
        Walk("OnTriggerExit", "GreeterBot");
        Assert.Equal(0, greeter.GetComponent<Animator>().GetInteger("State"));
        // Leaving resets the greeter's state and restores its original rotation.
        Assert.True(rotation == greeter.transform.rotation);

        Engine.Run(1.1f);
        // Within 1.1 s the dancer is in state 3 or state 7.
        Assert.Contains(Find("DancerBot").GetComponent<Animator>().GetInteger("State"), new[] { 3, 7 });
    }

    // ---- E6 feedback, bug report, crash metadata ----

    [Fact]
    public void TheBugReportHotkeySendsAReportAndCrashesCarryTheRoom()
    {
        Arrive();
        UnityEngine.Input.Press(KeyCode.LeftAlt);
        UnityEngine.Input.Press(KeyCode.LeftShift);
        UnityEngine.Input.Tap(KeyCode.B);
        Engine.Steps(3);
        // Alt, Shift and B send exactly one user report carrying these summary and dimension
        // values.
        var report = Assert.Single(UnityUserReporting.SentReports);
        Assert.Equal("User gen report summary", report.Summary);
        Assert.Contains(report.Dimensions, d => d.Name == "Category" && d.Value == "BTNuserReportDim");
        Assert.Contains(report.Dimensions, d => d.Name == "Platform.Version" && d.Value.StartsWith("LinuxPlayer."));
        Assert.Equal("Bug report submitted! Thank you.", Toast);

        Assert.Equal(Scenes.Venue, CrashReportHandler.GetUserMetadata("scene"));
        Assert.Equal(PhotonNetwork.CurrentRoom.Name, CrashReportHandler.GetUserMetadata("punRoom"));
        // The crash metadata records the scene, room, master flag and version. Here the local
        // client is the master, since no one else joined.
        Assert.Equal("True", CrashReportHandler.GetUserMetadata("isMaster"));
        Assert.Equal(UpdateAvailableHelper.thisAppVersionNum.ToString(), CrashReportHandler.GetUserMetadata("garranexVersion"));
    }

    [Fact]
    public void TheSurveyIsOfferedOnceAfterItsDelay()
    {
        StandIn.Backend.BackendServer.SetRemoteConfig("surveyDelay", 30);
        StandIn.Backend.BackendServer.SetRemoteConfig("survey", "https://feedback.example/forms/venue-2");
        Arrive();
        // With a delay of 30, the prompt is absent at 29 s and shown by 30.5 s.
        Engine.Run(29);
        Assert.False(Showing("FeedbackPrompt"));
        Engine.Run(1.5f);
        Click("SurveyButton");
        Assert.Equal("https://feedback.example/forms/venue-2", Application.openedURLs.Last());

        NextRunIntoVenue();
        // Once the survey link has been opened, the next run does not offer it again, even after
        // 31 s.
        Engine.Run(31);
        Assert.False(Showing("FeedbackPrompt"));
    }

    // ---- E7 display settings ----

    [Fact]
    public void NamesSwitchLODAndDebugObjects()
    {
        // lodBias is set to 1 first, so the later checks show the venue raised it to 2 and leaving
        // put it back to 1.
        QualitySettings.lodBias = 1;
        Arrive();
        int names = LayerMask.NameToLayer("SuperSmall");
        var cam = Camera.main;
        Assert.Equal(100, cam.layerCullDistances[names]);
        Find("NamesToggle").GetComponent<IPointerUpHandler>().OnPointerUp(new PointerEventData());
        Assert.Equal("Hiding names", Toast);
        // Unity treats a cull distance of 0 as the far plane, so names are hidden with a tiny
        // non-zero distance instead.
        Assert.Equal(0.0001f, cam.layerCullDistances[names]);
        Assert.True(Showing("NamesHiddenIcon"));
        Find("NamesToggle").GetComponent<IPointerUpHandler>().OnPointerUp(new PointerEventData());
        Assert.Equal("Showing names", Toast);
        Assert.Equal(100, cam.layerCullDistances[names]);

        Assert.Equal(2, QualitySettings.lodBias);
        Assert.False(Showing("DebugPanel"));
        Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
        Click("BackButton");
        Until(() => ActiveScene == "StagingScene");
        Assert.Equal(1, QualitySettings.lodBias);
    }

    [Fact]
    public void HDAndFrameRateModesAreKeptAcrossRuns()
    {
        Arrive();
        // The venue starts at the highest quality level with vSync 2.
        Assert.Equal(QualitySettings.names.Length - 1, QualitySettings.GetQualityLevel());
        Assert.Equal(2, QualitySettings.vSyncCount);
        Find("HDToggle").GetComponent<IPointerUpHandler>().OnPointerUp(new PointerEventData());
        Assert.Equal("HD turned off", Toast);
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Assert.Equal((0, 30), (QualitySettings.vSyncCount, Application.targetFrameRate));
        // HD off drops to level 2 with no vSync, a 30 fps cap and a 960×540 window.
        Assert.Equal((960, 540, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));

        // These hand-set values are overridden on the next run by the saved HD-off state, as the
        // asserts after the restart show.
        QualitySettings.SetQualityLevel(3);
        QualitySettings.vSyncCount = 1;
        NextRunIntoVenue();
        Assert.Equal((2, 0), (QualitySettings.GetQualityLevel(), QualitySettings.vSyncCount));
        Assert.True(Showing("HDOffIcon"));
        Find("HDToggle").GetComponent<IPointerUpHandler>().OnPointerUp(new PointerEventData());
        Assert.Equal("HD turned on", Toast);
        Assert.Equal((3, 2), (QualitySettings.GetQualityLevel(), QualitySettings.vSyncCount));
        // Turning HD on gives level 3 with vSync 2 and saves HDOn as true.
        Assert.True(ObscuredPrefs.GetBool("HDOn", false));
    }

    [Fact]
    public void SceneChangesWaitingForAnUnloadRunWhenItEndsOrStops()
    {
        Arrive();
        var unloader = GARRANEXResourceUnloader.instance;
        int asked = 0, done = 0;
        // Queues a counted callback with the unloader; done counts the callbacks that have run.
        void Ask() { asked++; unloader.InvokeWhenOK(() => done++); }
        // Keeps asking until a callback is held back (done < asked), meaning an unload is under
        // way; 60 is the wait's limit.
        Until(() => { Ask(); return done < asked; }, 60);
        Ask();
        Engine.Step();
        // One step later the held callbacks and the fresh one have all run.
        Assert.Equal(asked, done);
        Until(() => { Ask(); return done < asked; }, 60);
        unloader.StopRepeatUnload();
        // StopRepeatUnload runs the held callbacks at once, with no step in between.
        Assert.Equal(asked, done);
    }

    // ---- E8 interface helpers ----

    [Fact]
    public void TooltipsCursorsHelpMenuAndBillboards()
    {
        Arrive();
        var hd = Find("HDToggle");
        hd.GetComponent<UIToolTipScript>().OnPointerEnter(new PointerEventData());
        Assert.Equal("HD on/off", Text("TooltipText"));
        hd.GetComponent<UIToolTipScript>().OnPointerExit(new PointerEventData());
        Assert.False(Showing("Tooltip"));

        var minimap = Find("MinimapView").GetComponent<CursorClickDragScript>();
        minimap.OnPointerEnter(new PointerEventData());
        Assert.Equal("PointerCursorSD", Cursor.current.name);
        minimap.OnPointerClick(new PointerEventData());
        Assert.Null(Cursor.current);

        // The help content shows by itself within the wait limit of 10.
        Until(() => Showing("HelpContent"), 10);
        Click("HelpButton");
        // The button is clicked twice and the menu is then used, so the guide link opens from the
        // menu.
        Click("HelpButton");
        Click("HelpGuideButton");
        Assert.Equal("https://help.example/", Application.openedURLs.Last());
        Find("HelpMenu").GetComponent<HideOnExit>().OnPointerExit(new PointerEventData());
        Assert.False(Showing("HelpMenu"));
        Click("HelpButton");
        Click("HelpTipsButton");
        Assert.True(Showing("HelpContent"));

        Camera.main.transform.rotation = Quaternion.Euler(10, 70, 0);
        Engine.Step();
        // The sign turns each step to face the way the camera looks.
        Near(Camera.main.transform.rotation * Vector3.forward, Find("WelcomeSign").transform.forward);
        Assert.False(Showing("OfflineBanner"));

        // the content picker's canvas changes size: its 16:9 video image fits inside
        var picker = WebPDFHelper.instance.WebPDFCanvas;
        picker.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 300);
        picker.SendMessage("OnRectTransformDimensionsChange");
        // A 400×300 canvas takes a 16:9 image at full width: 400 × 9 / 16 = 225, which fits in the
        // 300 height.
        Assert.Equal(new Vector2(400, 225), WebPDFHelper.instance.videoPlayerRawImage.GetComponent<RectTransform>().sizeDelta);
    }

    [Fact]
    public void TheOfflineBannerShowsWhenTheConnectionCheckFails()
    {
        string backend = System.Environment.GetEnvironmentVariable(StandIn.Backend.BackendServer.UrlVariable);
        // The backend is pointed at port 1 on localhost so the connection check fails; finally
        // restores the URL for later tests.
        System.Environment.SetEnvironmentVariable(StandIn.Backend.BackendServer.UrlVariable, "http://127.0.0.1:1");
        try
        {
            SceneManager.LoadScene(Scenes.Launch);
            Until(() => Showing("OfflineBanner"), 5);
        }
        finally { System.Environment.SetEnvironmentVariable(StandIn.Backend.BackendServer.UrlVariable, backend); }
    }

    // ---- E9 remote switches ----

    [Theory]
    [InlineData(true, 200)]
    [InlineData(false, 100)]
    public void RemoteSwitchesFollowTheConfig(bool open, int level)
    {
        StandIn.Backend.BackendServer.SetRemoteConfig("libraryOpen", open);
        // For the false case lobbyLightLevel is left unset, so 100 is the level expected with no
        // value given.
        if (level != 100) StandIn.Backend.BackendServer.SetRemoteConfig("lobbyLightLevel", level);
        Arrive();
        Assert.Equal(open, Showing("LibraryOpenSign"));
        Assert.Equal(!open, Showing("LibraryClosedSign"));
        // Each colour channel is level/255; for example, 200 gives about 0.784.
        Assert.Equal(new Color(level / 255f, level / 255f, level / 255f), Find("LobbyLight").GetComponent<Light>().color);
    }

    // ---- E10 files and logs; tab order in forms ----

    public class VisitLog
    {
        /// <summary>
        /// Two public fields that the XML test saves and reads back.
        /// </summary>
        public string visitor;
        public int visits;
    }

    [Fact]
    public void XmlIsSavedAndLoadedBackAndTheLogBridgeLogs()
    {
        Launch("RecommendedSpecs");
        // Loading a file that has not been saved yet returns null.
        Assert.Null(FileHelper.loadFileToXML<VisitLog>("visits.xml"));
        FileHelper.saveXMLToFile<VisitLog>("visits.xml", new VisitLog { visitor = "Alex", visits = 3 });
        // The loaded result is cast back to VisitLog before its fields are compared.
        var back = (VisitLog)FileHelper.loadFileToXML<VisitLog>("visits.xml");
        Assert.Equal(("Alex", 3), (back.visitor, back.visits));

        // doLog, sent by message, writes the text to the engine's output.
        Find("LoggerBridge").SendMessage("doLog", "hello from the device");
        Assert.Contains("hello from the device", Engine.output);
    }

    [Fact]
    public void TabMovesThroughTheFormAndShiftTabBack()
    {
        SignIn("NEW-KEY-1", "UserDetailsScene");
        Engine.Step();
        var es = EventSystem.current;
        // The first name field is selected on entry.
        Assert.Equal("FirstNameInput", es.currentSelectedGameObject.name);
        UnityEngine.Input.Tap(KeyCode.Tab);
        Engine.Step();
        Assert.Equal("LastNameInput", es.currentSelectedGameObject.name);
        Find("OrgInput").SetActive(false);
        UnityEngine.Input.Tap(KeyCode.Tab);
        Engine.Step();
        // With OrgInput inactive, Tab from the last name skips it and wraps round to the first
        // name.
        Assert.Equal("FirstNameInput", es.currentSelectedGameObject.name);
        UnityEngine.Input.Press(KeyCode.LeftShift);
        UnityEngine.Input.Tap(KeyCode.Tab);
        Engine.Step();
        // Shift with Tab goes backwards, wrapping from the first name to the last name.
        Assert.Equal("LastNameInput", es.currentSelectedGameObject.name);
    }
}
