// Around the venue (jobs E1-E10): the display and cursor managers that live across scenes, and in the venue the
// quests, zone prompts and calls to action, ways of getting around, draggable objects, bots, feedback, display
// settings, interface helpers and remote switches.
using Crosstales.OnlineCheck;
using GARRANEXCameraControls;
using Photon.Pun;
using ThirdPersonCamera;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the managers that carry over between scenes under the given parent, then puts three
    /// more under the object named AppManager. That object must already exist when this runs,
    /// because GameObject.Find returns null for a missing or inactive object and the .transform
    /// access would then throw.
    /// </summary>
    static partial void BuildManagersAround(Transform managers)
    {
        // The cursor manager gets four blank textures: the SD pair at 32 by 32 pixels and the HD
        // pair at twice that, 64 by 64, each named so it can be told apart.
        var cursor = Child<CursorManager>("CursorManager", managers);
        cursor.pointerCursorTexSD = new Texture2D(32, 32) { name = "PointerCursorSD" };
        cursor.grabbedCursorTexSD = new Texture2D(32, 32) { name = "GrabbedCursorSD" };
        cursor.pointerCursorTexHD = new Texture2D(64, 64) { name = "PointerCursorHD" };
        cursor.grabbedCursorTexHD = new Texture2D(64, 64) { name = "GrabbedCursorHD" };
        Child<ResolutionManager>("ResolutionManager", managers);
        Child<FPSManager>("FPSManager", managers);
        Child<GARRANEXResourceUnloader>("ResourceUnloader", managers);
        // these don't keep themselves across scenes: they live under the app manager, which does
        var app = GameObject.Find("AppManager").transform;
        Child<CustomCrashHelper>("CrashHelper", app);
        Child<LoggerBridge>("LoggerBridge", app);

        // Lives under the app manager, so it survives scene changes along with it.
        var online = Child<OnlineStatusIndicator>("OnlineStatus", app);
        // The banner is handed over by field name as a string, which the compiler does not check
        // against OnlineStatusIndicator.
        Set(online, "statusIndicatorCanvas", Obj("OfflineBanner", online.transform));
        // The handler ignores the second argument and can outlive the indicator. Unity's bool test
        // on a destroyed object is false, so once the indicator is gone the check skips the call
        // instead of touching a dead component.
        OnlineCheck.Instance.OnOnlineCheckComplete += (isOnline, _) => { if (online) online.ShowStatusIndicator(isOnline); };
    }

    /// <summary>An object with a collider at a place: a trigger zone, or something to click.</summary>
    static T Place<T>(string name, Transform parent, Vector3 position, bool trigger = true) where T : Component
    {
        // A new object is made and placed before any component goes on, so the collider and T both
        // start at the given world position.
        var go = Obj(name, parent);
        go.transform.position = position;
        // With trigger true, the object is a zone that the enter and exit commands fire
        // OnTriggerEnter and OnTriggerExit on. With false, it is a solid thing for the click
        // command, such as a door, desk, chair or bench.
        go.AddComponent<BoxCollider>().isTrigger = trigger;
        // T goes on last. Unity runs Awake inside AddComponent on an active object, so T's Awake
        // already sees the collider and position. T is returned so callers can fill in its fields.
        return go.AddComponent<T>();
    }

    /// <summary>
    /// A bot is a trigger zone carrying AutobotSimpleScript, plus an Animator given to it as
    /// myAnimator. The desks below pass bots to their CTA scripts as autoBotScript.
    /// </summary>
    static AutobotSimpleScript Bot(string name, Transform parent, Vector3 position)
    {
        var bot = Place<AutobotSimpleScript>(name, parent, position);
        bot.myAnimator = bot.gameObject.AddComponent<Animator>();
        return bot;
    }

    /// <summary>
    /// Wires the venue's helpers into env and links them to one another through locals such as map,
    /// info and gardenSpot. Camera.main must exist, and env must have direct children named
    /// HelpMenu and HelpContent. Without them the calls on a null camera or a null Find result
    /// throw.
    /// </summary>
    static partial void BuildVenueAround(Transform env)
    {
        var cam = Camera.main;
        // Each of the three camera controls is added only when the camera lacks it, so one already
        // present is kept and not doubled.
        foreach (var type in new[] { typeof(FreeForm), typeof(Follow), typeof(DisableFollow) })
            if (cam.GetComponent(type) == null) cam.gameObject.AddComponent(type);
        // This one is added unconditionally and told which camera to turn.
        cam.gameObject.AddComponent<CameraRotateScript>().myCamera = cam;

        // ---- interface helpers (E8) ----
        var tipCanvas = Child<Canvas>("TooltipCanvas", env);
        // The helper sits on the same canvas it is given. The RectTransform casts below hold
        // because Canvas and Image each require a RectTransform on their object.
        var tips = tipCanvas.gameObject.AddComponent<ToolTipHelper>();
        tips.tooltipCanvas = tipCanvas;
        tips.canvasRectTransform = (RectTransform)tipCanvas.transform;
        var tip = Child<Image>("Tooltip", tipCanvas.transform);
        tips.toolTipTransform = (RectTransform)tip.transform;
        tips.textObj = Label("TooltipText", tip.transform);

        // Transform.Find looks only at direct children by name, so HelpMenu must sit right under
        // env.
        var helpMenu = env.Find("HelpMenu").gameObject;
        var help = helpMenu.AddComponent<HelpMenuScript>();
        help.helpMenu = helpMenu;
        help.helpContent = env.Find("HelpContent").gameObject;
        // The three help buttons are children of the menu and call its help script directly.
        Button("HelpTipsButton", helpMenu.transform, help.ShowHelpTips);
        Button("HelpVideosButton", helpMenu.transform, help.ShowVideoTutorials);
        Button("HelpGuideButton", helpMenu.transform, help.ShowGuide);
        // HideOnExit is aimed at the menu object itself.
        helpMenu.AddComponent<HideOnExit>().target = helpMenu;

        // A billboard two units up and five ahead of the origin. The MeshRenderer it gets is also
        // the one handed to it as myRend.
        var sign = Child<CameraFacingBillboard>("WelcomeSign", env);
        sign.transform.position = new Vector3(0, 2, 5);
        sign.myRend = sign.gameObject.AddComponent<MeshRenderer>();
        Child<DestroyInProduction>("DebugPanel", env);

        // ---- calls to action and info prompts (E2) ----
        var cta = Child<CTAHelper>("CTAHelper", env);
        // The CTA text, button and button label all hang under CTAContent.
        cta.CTAContent = Obj("CTAContent", cta.transform);
        cta.actionTextObject = Label("CTAText", cta.CTAContent.transform);
        // The button's click goes to cta.OnButtonClicked. Its label is a child of the button, not
        // of CTAContent.
        var ctaButton = Button("CTAButton", cta.CTAContent.transform, cta.OnButtonClicked);
        cta.ButtonObject = ctaButton.gameObject;
        cta.buttonTextObject = Label("CTAButtonText", ctaButton.transform);
        cta.CTAContent_Vendor = Obj("VendorCTAContent", cta.transform, false);

        // A single prompt canvas and text are shared. The history zone carries its own text, and
        // the notice board below feeds text in through ShowThisInfoPrompt.
        var info = Child<NewInfoPromptHelper>("InfoPrompt", env);
        info.infoPromptCanvas = Obj("InfoPromptCanvas", info.transform);
        info.infoPromptText = Label("InfoPromptText", info.infoPromptCanvas.transform);
        // Place's default makes this a trigger zone, so the enter command on HistoryZone reaches
        // it.
        Place<NewInfoPromptScript>("HistoryZone", env, new Vector3(-20, 0, 10)).infoPromptText =
            "The old courthouse was built in 1867 and became the campus court in 2021.";

        // ---- getting around (E3) ----
        var map = Obj("ExpandedMap", env, false);
        map.AddComponent<ExpandedMapHelper>();
        // Each click flips the map: hidden goes to shown, shown goes to hidden.
        Button("MapButton", env, () => map.SetActive(!map.activeSelf));
        Child<ClickNavHelper>("ClickNavHelper", env);

        // Arrival point inside the library. A yaw of 180 degrees turns it to face along negative
        // Z, away from the door at z 45.
        var librarySpawn = Obj("LibrarySpawn", env).transform;
        librarySpawn.position = new Vector3(30, 0, 40);
        librarySpawn.rotation = Quaternion.Euler(0, 180, 0);
        // Solid, not a trigger, so it is clicked and not walked into. Its spawn object is the
        // arrival point above.
        var door = Place<ClickNavObject>("LibraryDoor", env, new Vector3(30, 1, 45), false);
        door.message = "Library";
        door.mySpawnObj = librarySpawn;
        // A trigger at z 42, between the arrival point at z 40 and the door at z 45. The door's
        // own collider is put into its disableTheseColliders list.
        var library = Place<ActivateOnEnterScript>("LibraryEntrance", env, new Vector3(30, 0, 42));
        library.disableTheseColliders.Add(door.GetComponent<Collider>());
        library.myEnterEvent = new UnityEvent();
        library.myExitEvent = new UnityEvent();

        // Solid and clickable. A single click shows an info prompt, and a double click only opens
        // the map, unlike MapButton, which toggles it.
        var notice = Place<ObjectClickHelper>("NoticeBoard", env, new Vector3(4, 1, 6), false);
        notice.message = "Notice board";
        notice.onSingleClick = new UnityEvent();
        notice.onSingleClick.AddListener(() => info.ShowThisInfoPrompt("Orientation talk at 3 pm in the auditorium."));
        notice.onDoubleClick = new UnityEvent();
        notice.onDoubleClick.AddListener(() => map.SetActive(true));

        // One point serves both the minimap's garden button and the garden task zone, so the two
        // stay at the same place.
        var gardenSpot = Obj("GardenSpot", env).transform;
        gardenSpot.position = new Vector3(-40, 0, 60);
        // The pin sits under the map object. While the map is inactive its pin is too, and
        // GameObject.Find, which the click command uses, skips inactive objects, so a click on
        // MapLibraryPin waits until the map is open.
        var pin = map.AddComponent<TeleportToHelper>();
        pin.targetLocation = librarySpawn;
        Button("MapLibraryPin", map.transform, pin.TeleportToLocation);

        // When the camera renders orthographically, an orthographicSize of 30 shows 60 units of
        // height. It sits 100 units up.
        var minimapCam = Child<Camera>("MinimapCam", env);
        minimapCam.orthographicSize = 30;
        minimapCam.transform.position = new Vector3(0, 100, 0);
        minimapCam.gameObject.AddComponent<NoShadowsCam>();
        var minimap = minimapCam.gameObject.AddComponent<MinimapCamScript>();
        minimap.minimapCanvas = Obj("MinimapCanvas", env, false);
        // The minimap image gets the click-drag script, with the grab cursor turned off and the
        // default action on click turned on.
        var minimapView = Child<RawImage>("MinimapView", minimap.minimapCanvas.transform).gameObject.AddComponent<CursorClickDragScript>();
        minimapView.ShowGrabOnClick = false;
        minimapView.defaultOnClick = true;
        // The zoom script and the garden location script sit on the minimap canvas. Their buttons
        // are children of it, so they share its visibility.
        var zoom = minimap.minimapCanvas.AddComponent<MiniMapZoomScript>();
        zoom.MiniMapCamRef = minimapCam;
        Button("ZoomInButton", minimap.minimapCanvas.transform, zoom.ZoomInClicked);
        Button("ZoomOutButton", minimap.minimapCanvas.transform, zoom.ZoomOutClicked);
        var garden = minimap.minimapCanvas.AddComponent<LocationItemScript>();
        garden.target = gardenSpot;
        Button("GardenLocationButton", minimap.minimapCanvas.transform, garden.GoToLocation);

        var stage = Obj("AudiStage", env).transform;
        stage.position = new Vector3(60, 1, 0);
        // The usher faces the stage at x 60. Its highlight material is plain yellow.
        var usher = Child<AudiUsherScript>("AudiUsher", env);
        usher.lookToTarget = stage;
        usher.chairHighlightMaterial = new Material { name = "ChairHighlight", color = Color.yellow };
        // Two solid chairs at x 50, with z equal to i times 2: chair 1 at z 2 and chair 2 at z 4.
        // Each gets a MeshRenderer.
        for (int i = 1; i <= 2; i++)
            Place<AudiChairScript>("AudiChair" + i, env, new Vector3(50, 0, i * 2), false).gameObject.AddComponent<MeshRenderer>();

        // The seat point is a child half a unit above the bench's origin, in the bench's local
        // space.
        var bench = Place<GenericSeatHelper>("Bench", env, new Vector3(-10, 0, -10), false);
        bench.spawnTrans = Obj("BenchSeat", bench.transform).transform;
        bench.spawnTrans.localPosition = new Vector3(0, 0.5f, 0);
        bench.highlightProjector = Child<Projector>("BenchHighlight", bench.transform).gameObject;

        // ---- draggable objects (E4) ----
        var ball = Place<DraggableObject>("DraggableBall", env, new Vector3(2, 0, 4), false);
        // Takeover ownership lets any client take the ball at once, without the current owner
        // agreeing.
        ball.gameObject.AddComponent<PhotonView>().OwnershipTransfer = OwnershipOption.Takeover;
        ball.gameObject.AddComponent<CursorClickDragScript>();

        // ---- quests, badges and mementos (E1), bots (E5) ----
        var quests = Child<TaskBadgeManager>("TaskBadgeManager", env);
        // The inactive logo colour at 0.3 is darker than Color.grey at 0.5. The active colour is a
        // warm yellow.
        quests.inactiveColor = Color.grey;
        quests.inactiveLogoColor = new Color(0.3f, 0.3f, 0.3f);
        quests.activeColor = new Color(1, 0.8f, 0.2f);
        quests.activeIconColor = Color.white;
        quests.badgesOverlay = Obj("BadgesOverlay", env);
        quests.medalContent = Obj("MedalContent", env);
        Button("CloseMedalButton", quests.medalContent.transform, () => quests.medalContent.SetActive(false));
        quests.taskBadgeContainer = Obj("TaskBadges", env).transform;
        quests.taskCountText = Label("TaskCount", env);
        // The effect prefab is fetched through Engine.Prefab by name.
        quests.taskCompletedPrefab = Engine.Prefab("TaskCompletedEffect");
        Button("QuestsButton", env, quests.ShowTasksOrMedal);
        // Each tuple becomes one badge named Badge_ plus its id, for example Badge_garden, with
        // its task text, hint and completion message.
        foreach (var (id, message, hint, done) in new[]
        {
            ("idcard", "Collect your ID card", "Ask the guard at the security desk", "You collected your ID card!"),
            ("borrow", "Borrow and return a book", "Ask the librarian", ""),
            ("garden", "Find the secret garden", "It's behind the library", "You found the secret garden!"),
        })
        {
            var badge = Child<TaskBadgeScript>("Badge_" + id, quests.taskBadgeContainer);
            // This uniqueID is the value TaskCompleteHelper.taskID has to match, as the garden
            // zone's does below.
            badge.uniqueID = id;
            badge.message = message;
            badge.hint = hint;
            badge.taskCompleteMssg = done;
            badge.badgeImage = Child<Image>("Badge", badge.transform);
            badge.badgeImage2 = Child<Image>("Logo", badge.transform);
            badge.badgeBKG = Child<Image>("Background", badge.transform);
            badge.messageText = Label("Message", badge.transform);
        }
        // A trigger at the garden spot's position that fires on entry, tied to the garden badge by
        // its id.
        var gardenTask = Place<TaskCompleteHelper>("GardenZone", env, gardenSpot.position);
        gardenTask.taskID = "garden";
        gardenTask.fireOnTriggerEntry = true;

        // The guard stands at z 10, and its ID desk zone is two units further along z.
        var guard = Bot("GuardBot", env, new Vector3(10, 0, 10));
        var idCard = Place<ICCardCTA>("IDCardDesk", env, new Vector3(10, 0, 12));
        idCard.messageText = "Collect your student ID card";
        idCard.buttonText = "Collect";
        idCard.autoBotScript = guard;
        idCard.myEvent = new UnityEvent();
        // The desk's event calls back into the desk's own handler.
        idCard.myEvent.AddListener(idCard.CollectIDCTAClicked);

        // One librarian serves two desks, borrow at x 32 and return at x 36. Only borrow sets
        // notForKids.
        var librarian = Bot("LibrarianBot", env, new Vector3(32, 0, 30));
        var borrow = Place<BorrowbookCTA>("BorrowDesk", env, new Vector3(32, 0, 32));
        borrow.messageText = "Borrow a book?";
        borrow.buttonText = "Borrow";
        borrow.notForKids = true;
        borrow.autoBotScript = librarian;
        borrow.myEvent = new UnityEvent();
        borrow.myEvent.AddListener(borrow.BorrowCTAClicked);
        var giveBack = Place<ReturnbookCTA>("ReturnDesk", env, new Vector3(36, 0, 32));
        giveBack.messageText = "Return your book?";
        giveBack.buttonText = "Return";
        giveBack.autoBotScript = librarian;
        giveBack.myEvent = new UnityEvent();
        giveBack.myEvent.AddListener(giveBack.ReturnCTAClicked);

        var greeter = Bot("GreeterBot", env, new Vector3(0, 0, 3));
        // The greeter's desk is a trigger zone one unit in front of it. Its button opens the map.
        greeter.myCTATrigger = Place<CTATriggerScript>("WelcomeDesk", env, new Vector3(0, 0, 2));
        greeter.myCTATrigger.messageText = "Welcome to the campus! Need a map?";
        greeter.myCTATrigger.buttonText = "Open map";
        greeter.myCTATrigger.myEvent = new UnityEvent();
        greeter.myCTATrigger.myEvent.AddListener(() => map.SetActive(true));

        // The dancer itself is solid. Its trigger zone two units before it shows text only: no
        // button, and an event with no listeners.
        var dancer = Place<AutobotDanceScript>("DancerBot", env, new Vector3(-5, 0, 20), false);
        dancer.myAnimator = dancer.gameObject.AddComponent<Animator>();
        dancer.myCTATrigger = Place<CTATriggerScript>("DanceFloorZone", env, new Vector3(-5, 0, 18));
        dancer.myCTATrigger.messageText = "Join the dance! Press 3 to 9 to dance.";
        dancer.myCTATrigger.showButton = false;
        dancer.myCTATrigger.myEvent = new UnityEvent();

        // The sprite covers the whole 64 by 64 texture with its pivot at the centre (0.5, 0.5). It
        // is registered with the engine under the given path.
        Engine.RegisterResource("mementos/Singapore", Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f)));
        var memento = Child<MementoIconPrefabScript>("MementoIcon", env);
        memento.iconImage = Child<Image>("MementoImage", memento.transform);
        memento.iconText = Label("MementoTitle", memento.transform);

        // ---- feedback and bug reports (E6) ----
        var feedback = Child<FeedbackHelper>("Feedback", env);
        // Both buttons sit inside the prompt, and the close button just deactivates it.
        feedback.FeedbackContent = Obj("FeedbackPrompt", feedback.transform);
        Button("SurveyButton", feedback.FeedbackContent.transform, feedback.ShowSurveyClicked);
        Button("CloseFeedbackButton", feedback.FeedbackContent.transform, () => feedback.FeedbackContent.SetActive(false));
        // Turns on the report helper's hotkey.
        Child<GARRANEXUserReportHelper>("UserReport", env).IsHotkeyEnabled = true;

        // ---- display settings (E7) ----
        var hd = Child<Image>("HDToggle", env).gameObject.AddComponent<HDToggleScript>();
        // The on and off icons are children of the toggle itself, so deactivating the toggle hides
        // both.
        hd.onIcon = Obj("HDOnIcon", hd.transform);
        hd.offIcon = Obj("HDOffIcon", hd.transform);
        hd.gameObject.AddComponent<UIToolTipScript>().tooltipString = "HD on/off";
        var cull = Child<CullDistanceHelper>("CullDistances", env);
        // Cull distances are applied with the main camera as the player camera.
        cull.playerCam = cam;
        var names = Child<Image>("NamesToggle", env).gameObject.AddComponent<NoNamesSwitch>();
        // The names switch is handed the same cull helper created just above.
        names.thisCullDistHelper = cull;
        names.activeIcon = Obj("NamesShownIcon", names.transform);
        names.mutedIcon = Obj("NamesHiddenIcon", names.transform);
        names.gameObject.AddComponent<UIToolTipScript>().tooltipString = "Show/hide names";
        Child<LODBiasOverride>("LODBias", env);

        // ---- remote switches (E9) ----
        var remote = Child<RemoteEnableDisable>("LibrarySwitch", env);
        // The library switch is keyed to a remote config entry. It lists one sign to enable and
        // one to disable.
        remote.remoteConfigKey = "libraryOpen";
        remote.enableThese.Add(Obj("LibraryOpenSign", env));
        remote.disableThese.Add(Obj("LibraryClosedSign", env));
        var light = Child<RemoteLightColor>("LobbyLight", env);
        light.thisLight = light.gameObject.AddComponent<Light>();
        // The lobby light is keyed to its own remote entry and drives a Light added to the same
        // object.
        light.remoteKey = "lobbyLightLevel";
    }
}
