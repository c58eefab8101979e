// The scene set-up: what each scene that the code loads holds, wired as the engine's scenes would be.
// The start program and the tests both register these scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Handlers;
using Managers;
using Photon.Pun;
using ThirdPersonCamera;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Venue is the main court's scene name; the area files compare the active scene's name with it
    /// before they add the objects that belong only to the court.
    /// </summary>
    public const string Launch = "LaunchScene", Venue = "MainCourtDemo";
    /// <summary>
    /// Read when the class is first used: it takes the first field of each row of
    /// Resources/AvatarList.csv under the app's base directory, and a missing file makes that first
    /// use fail with a TypeInitializationException.
    /// </summary>
    public static readonly string[] AvatarNames =
        CSVParser.ParseCSV(System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "AvatarList.csv"))).Select(r => r[0]).ToArray();

    /// <summary>Registers the scenes and the prefabs that the code loads from Resources.</summary>
    public static void Register()
    {
        // Each avatar name becomes a prefab at "GARRANEXAvatars/<name>"; RegisterRooms loads these
        // by the same path and adds LOD groups, so this loop has to run before the call to
        // RegisterRooms below.
        foreach (string avatar in AvatarNames)
        {
            Engine.RegisterResource("GARRANEXAvatars/" + avatar, Engine.Prefab(avatar, go =>
            {
                go.AddComponent<PhotonView>();
                go.AddComponent<Animator>();
                go.AddComponent<PlayerInitScript>();
                Child<MeshRenderer>("Body", go.transform);
            }));
        }
        Engine.RegisterScene(Launch, BuildLaunch);
        Engine.RegisterScene("RecommendedSpecs", () =>
        {
            var reco = Root("RecoSpecs").AddComponent<RecoSpecsHelper>();
            // the password build's screen leads on to the password gate
            var toPassword = reco.gameObject.AddComponent<GoToSceneHelper>();
            toPassword.targetScene = "PasswordScene";
            // The choice between the two handlers is made each time this builder runs, from
            // AppManager.instance.passwordAuth at that moment.
            Button("ContinueButton", reco.transform, AppManager.instance.passwordAuth ? toPassword.GoToTargetScene : reco.CheckRefreshToken);
        });
        Engine.RegisterScene("SignInScene", BuildSignIn);
        Engine.RegisterScene("UserDetailsScene", BuildUserDetails);
        Engine.RegisterScene("PasswordScene", () =>
        {
            var handler = Root("PasswordScreen").AddComponent<PasswordSceneHandler>();
            handler.passwordIF = Input("PasswordInput", handler.transform);
            Button("EnterButton", handler.transform, handler.CheckPassword);
            Button("ContactUsButton", handler.transform, handler.gameObject.AddComponent<ContactUsScript>().PromptContactUsEmail);
        });
        Engine.RegisterScene("StagingScene", BuildStaging);
        Engine.RegisterScene(Venue, BuildVenue);
        // RegisterRooms resets masterWidget to false and registers the hall and private-room
        // scenes; RegisterVoice adds the auditorium and voice test scenes.
        RegisterRooms();
        RegisterVoice();
    }

    // Each area of the venue adds its objects in a file of its own (Scenes.<Area>.cs).
    static partial void RegisterRooms();
    static partial void RegisterVoice();
    /// <summary>
    /// A partial method that no file implements does nothing when it is called, so an area can
    /// leave out any of these hooks.
    /// </summary>
    static partial void BuildManagersRooms(Transform managers);
    static partial void BuildManagersTalk(Transform managers);
    static partial void BuildManagersAround(Transform managers);
    static partial void BuildStagingRooms(Transform screen);
    static partial void BuildVenueRooms(Transform env);
    static partial void BuildVenueTalk(Transform env);
    static partial void BuildVenueVoice(Transform env);
    static partial void BuildVenueContent(Transform env);
    static partial void BuildVenueAround(Transform env);

    // ---- building blocks ----

    /// <summary>A scene's root object, with the scene's event system and camera made the first time.</summary>
    public static GameObject Root(string name)
    {
        // Both checks make the event system and the tagged main camera only when the scene lacks
        // them, so later Root calls in the same scene reuse the first ones.
        if (EventSystem.current == null) new GameObject("EventSystem").AddComponent<EventSystem>();
        if (Camera.main == null) new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // The root gets a RectTransform rather than a plain Transform.
        return new GameObject(name, typeof(RectTransform));
    }

    public static GameObject Obj(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the new object's local values; a null parent leaves it a
        // root object, which BuildLaunch and the avatar holder rely on.
        go.transform.SetParent(parent, false);
        // Passing false makes the object start inactive, as for the hidden panels that a button
        // later toggles with SetActive.
        go.SetActive(active);
        return go;
    }

    public static T Child<T>(string name, Transform parent, bool active = true) where T : Component =>
        Obj(name, parent, active).AddComponent<T>();

    public static TextMeshProUGUI Label(string name, Transform parent) => Child<TextMeshProUGUI>(name, parent);

    public static TMP_InputField Input(string name, Transform parent) => Child<TMP_InputField>(name, parent);

    public static Button Button(string name, Transform parent, UnityAction onClick)
    {
        var button = Child<Button>(name, parent);
        // The button is returned so callers can keep it or take its gameObject.
        button.onClick.AddListener(onClick);
        return button;
    }

    public static TMP_Dropdown Dropdown(string name, Transform parent, params string[] options)
    {
        var dropdown = Child<TMP_Dropdown>(name, parent);
        // The options replace any existing ones, in the order given, so option i has value i in
        // onValueChanged: "Alumni" is 1 in the category dropdowns.
        dropdown.options = options.Select(o => new TMP_Dropdown.OptionData(o)).ToList();
        return dropdown;
    }

    /// <summary>Sets a serialized field, private or not, as the scene file would.</summary>
    public static void Set(object target, string field, object value)
    {
        var type = target.GetType();
        FieldInfo f = null;
        // Walks up from the runtime type because GetField with NonPublic does not return private
        // fields declared in a base class; the loop stops at the first type that declares the
        // name, so a field in a derived type wins over a same-named one further up.
        for (; f == null && type != null; type = type.BaseType)
            f = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // If no type in the chain declares the name, f stays null and this call throws
        // NullReferenceException.
        f.SetValue(target, value);
    }

    // ---- the launch scene and the managers that live across scenes ----

    static void BuildLaunch()
    {
        Transform managers = null; // root objects: only those can live across scenes

        var app = Child<AppManager>("AppManager", managers);
        app.playerNamePrefabRef = Engine.Prefab("PlayerName", tag =>
        {
            var indicator = tag.AddComponent<SpeechIndicatorHelper>();
            Child<TextMeshPro>("playerNameText (TMP)", tag.transform);
            indicator.backgroundSpriteR = Child<SpriteRenderer>("Background", tag.transform);
            indicator.backgroundSpriteR.size = new Vector2(1, 0.3f);
            indicator.speechIndicatorSpriteR = Child<SpriteRenderer>("SpeechIndicator", tag.transform, false);
        });
        app.playerMarkerPrefab = Engine.Prefab("PlayerMarker");
        app.otherPlayerMarkerPrefab = Engine.Prefab("OtherPlayerMarker");
        app.falloffIndicatorPrefab = Engine.Prefab("FalloffIndicator", go => go.AddComponent<Projector>());
        // A curve from value 1 at time 0 to value 0 at time 1.
        app.falloffCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));

        var firebase = Child<FirebaseManager>("FirebaseManager", managers);
        firebase.tokenManager = firebase.gameObject.AddComponent<TokenManager>();
        firebase.userInfoManager = firebase.gameObject.AddComponent<UserInfoManager>();
        firebase.spaceDataManager = firebase.gameObject.AddComponent<SpaceDataManager>();

        var toast = Child<ToastManager>("ToastManager", managers);
        toast.toastCanvas = Obj("ToastCanvas", toast.transform);
        toast.toastMessage = Label("ToastMessage", toast.toastCanvas.transform);
        toast.background = Child<Image>("ToastBackground", toast.toastCanvas.transform);

        var loading = Child<LoadingIndicator>("LoadingIndicator", managers);
        var loadingCanvas = Obj("LoadingCanvas", loading.transform);
        // Set reaches these LoadingIndicator fields by reflection, which works whether or not they
        // are public; the strings must match the declared field names exactly.
        Set(loading, "Canvas", loadingCanvas);
        Set(loading, "overlay", Child<Image>("Overlay", loadingCanvas.transform));
        Set(loading, "spinnerImage", Child<Image>("Spinner", loadingCanvas.transform));
        Set(loading, "progressText", Label("ProgressText", loadingCanvas.transform));

        Child<RemoteConfigManager>("RemoteConfigManager", managers);

        var update = Child<UpdateAvailableHelper>("UpdateAvailable", managers);
        update.updateContent = Obj("UpdateContent", update.transform, false);
        // The exit button quits the application directly through Application.Quit.
        update.exitButton = Button("ExitButton", update.updateContent.transform, Application.Quit).gameObject;
        Button("DownloadButton", update.updateContent.transform, update.DownloadButtonClicked);

        // The area hooks come after the shared managers so they can add their own;
        // BuildManagersRooms adds the master widget only when masterWidget is set.
        BuildManagersRooms(managers);
        BuildManagersTalk(managers);
        BuildManagersAround(managers);

        // This is the first Root call in the launch scene, so it is where that scene's event
        // system and main camera get made; the managers above were built with Obj and make
        // neither.
        var launch = Root("LaunchCanvas").AddComponent<LaunchSceneHelper>();
        Set(launch, "progressFillImage", Child<Image>("ProgressFill", launch.transform));
        launch.progressText = Label("ProgressText", launch.transform);
    }

    // ---- signing in ----

    static void BuildSignIn()
    {
        var handler = Root("SignInScreen").AddComponent<SigninSceneHandler>();
        handler.keyIF = Input("KeyInput", handler.transform);
        Button("SignInButton", handler.transform, handler.SignIn);
        Button("ContactUsButton", handler.transform, handler.PromptContactUsEmail);
        Button("TermsButton", handler.transform, handler.gameObject.AddComponent<TermsLinkHelper>().OnTermsClick);
        var site = handler.gameObject.AddComponent<OpenURLHelper>();
        site.myURL = "https://venue.example/about";
        Button("WebsiteButton", handler.transform, site.OpenMyURL);
        // The key field gets a validator with enforceSingleLine and is the only entry in the
        // navigation handler's tab list.
        handler.keyIF.gameObject.AddComponent<InputFieldValidator>().enforceSingleLine = true;
        handler.gameObject.AddComponent<NavigationHandler>().tabbables = new List<GameObject> { handler.keyIF.gameObject };
    }

    static void BuildUserDetails()
    {
        var form = Root("UserDetailsScreen");
        var details = form.AddComponent<UserDetailsHandler>();
        details.firstNameIF = Input("FirstNameInput", form.transform);
        details.lastNameIF = Input("LastNameInput", form.transform);
        details.orgIF = Input("OrgInput", form.transform);
        // The options keep this order, so values 0 to 3 map to First Year, Alumni, Staff and
        // Guest; the profile overlay's dropdown uses the same list.
        details.categoryDropdown = Dropdown("CategoryDropdown", form.transform, "First Year", "Alumni", "Staff", "Guest");
        details.firstNameIF.onEndEdit.AddListener(details.EnforceFirstName);
        details.lastNameIF.onEndEdit.AddListener(details.EnforceLastName);
        Button("CreateAccountButton", form.transform, details.CreateAccountFromUserDetails);

        // The second handler shares the first-name and last-name fields of UserDetailsHandler
        // rather than having its own, so both read the same inputs.
        var quick = form.AddComponent<UserDetails_UQ>();
        quick.firstNameIF = details.firstNameIF;
        quick.lastNameIF = details.lastNameIF;
        Button("NextButton", form.transform, quick.NextClicked);
        Button("BackButton", form.transform, quick.BackClicked);

        foreach (var field in new[] { details.firstNameIF, details.lastNameIF, details.orgIF })
            field.gameObject.AddComponent<InputFieldValidator>().enforceSingleLine = true;
        // The tab list follows the form's order: first name, last name, organisation.
        form.AddComponent<NavigationHandler>().tabbables =
            new List<GameObject> { details.firstNameIF.gameObject, details.lastNameIF.gameObject, details.orgIF.gameObject };
    }

    // ---- staging ----

    static void BuildStaging()
    {
        var screen = Root("StagingScreen");
        // BuildStagingRooms, at the end, finds this PhotonStagingHelper with GetComponent, so it
        // must be added to the screen before that call.
        var staging = screen.AddComponent<PhotonStagingHelper>();
        staging.GoButton = Button("GoButton", screen.transform, staging.GoClicked);
        staging.buttonLabel = Label("GoLabel", staging.GoButton.transform);
        staging.buttonLoadingText = Label("GoLoadingText", staging.GoButton.transform);
        staging.observerModeText = Obj("ObserverModeText", screen.transform, false);

        var avatars = screen.AddComponent<AvatarRenderer>();
        // A null parent makes the holder a root object, outside the staging screen.
        avatars.avatarHolder = Obj("AvatarHolder", null).transform;
        avatars.helpContent = Obj("AvatarHelp", screen.transform, false);
        avatars.helpButton = Button("AvatarHelpButton", screen.transform, avatars.ToggleHelpOnClick).gameObject;
        Button("NextAvatarButton", screen.transform, avatars.ShowNext);
        Button("PrevAvatarButton", screen.transform, avatars.ShowPrev);
        Button("SuggestAvatarButton", screen.transform, avatars.SuggestAnAvatar);

        screen.AddComponent<MicCheckHelper>();
        screen.AddComponent<GreetingScript>().greetingText = Label("Greeting", screen.transform);
        BuildProfileOverlay(screen.transform);
        BuildStagingRooms(screen.transform);
    }

    static void BuildProfileOverlay(Transform parent)
    {
        var overlay = Obj("ProfileOverlay", parent, false);
        var profile = overlay.AddComponent<ProfileOverlayHelper>();
        profile.buttonGroup = Obj("ProfileButtons", overlay.transform);
        profile.deleteConfirmationGroup = Obj("DeleteConfirmation", overlay.transform, false);
        profile.blockerPanel = Obj("Blocker", overlay.transform, false);
        profile.keyToDeleteIF = Input("KeyToDeleteInput", profile.deleteConfirmationGroup.transform);
        profile.panelTitle = Label("PanelTitle", overlay.transform);
        profile.nameText = Label("NameText", overlay.transform);
        profile.userTypeText = Label("UserTypeText", overlay.transform);
        profile.orgText = Label("OrgText", overlay.transform);
        profile.categoryDropdown = Dropdown("ProfileCategoryDropdown", overlay.transform, "First Year", "Alumni", "Staff", "Guest");
        // onValueChanged passes the chosen option's index to OnCategoryChanged.
        profile.categoryDropdown.onValueChanged.AddListener(profile.OnCategoryChanged);
        Button("SignOutButton", profile.buttonGroup.transform, profile.SignOutClicked);
        Button("DeleteAccountButton", profile.buttonGroup.transform, profile.DeleteClicked);
        Button("ConfirmDeleteButton", profile.deleteConfirmationGroup.transform, profile.ConfirmDeleteClicked);
        // Toggles the overlay from its current activeSelf: it starts hidden, so the first click
        // shows it and the next hides it.
        Button("ProfileButton", parent, () => overlay.SetActive(!overlay.activeSelf));
    }

    // ---- the venue ----

    static void BuildVenue()
    {
        // BuildOtherVenue finds this root with GameObject.Find("Environment"), so the name must
        // stay as it is.
        var env = Root("Environment");
        var refs = env.AddComponent<EnvSceneReferences>();
        // Root above made a main camera if none existed, so Camera.main is set here; that same
        // camera gets the CameraController.
        refs.playerCam = Camera.main;
        Camera.main.gameObject.AddComponent<CameraController>();
        refs.bannerImage = Child<Image>("Banner", env.transform);
        refs.otherPlayerContainer = Obj("OtherPlayers", env.transform).transform;

        var spawn = Child<PlayerInstantiator>("PlayerSpawn", env.transform);
        // The spawn object is its own spawn transform; the spawn area is a separate sibling scaled
        // 4 by 0 by 4, so it is flat in y.
        spawn.spawnTransform = spawn.transform;
        spawn.boundsRenderer = Child<MeshRenderer>("SpawnArea", env.transform);
        spawn.boundsRenderer.transform.localScale = new Vector3(4, 0, 4);

        var percent = Child<PercentPositionHelper>("PercentPosition", env.transform);
        percent.minRef = Obj("MinRef", env.transform).transform;
        // The two references span 200 units in x and z and 60 in y, from (-100, -10, -100) to
        // (100, 50, 100).
        percent.minRef.position = new Vector3(-100, -10, -100);
        percent.maxRef = Obj("MaxRef", env.transform).transform;
        percent.maxRef.position = new Vector3(100, 50, 100);

        var sync = Obj("SyncRPCHelper", env.transform);
        sync.AddComponent<PhotonView>();
        sync.AddComponent<SyncRPCHelper>();
        env.AddComponent<NetworkedPlayerCounter>();
        var crowd = env.AddComponent<StaticCrowdManager>();
        for (int i = 0; i < 10; i++)
        {
            var member = Obj("Crowd" + i, env.transform, false);
            // Ten inactive crowd members stand in a row at z = 20 with x = i * 2 - 10: -10 for the
            // first, 8 for the tenth, 2 apart.
            member.transform.position = new Vector3(i * 2 - 10, 0, 20);
            crowd.crowdMembers.Add(member);
        }
        env.AddComponent<SpeechDetector>();

        var ui = env.AddComponent<EnvUIHelper>();
        ui.helpContent = Obj("HelpContent", env.transform, false);
        ui.helpMenu = Obj("HelpMenu", env.transform, false);
        ui.helpButton = Button("HelpButton", env.transform, ui.HelpClicked).gameObject;
        ui.talkHelpContent = Obj("TalkHelp", env.transform, false);
        ui.backgroundAudioSource = env.AddComponent<AudioSource>();
        ui.observerModeLabel = Obj("ObserverModeLabel", env.transform, false);
        Button("BackButton", env.transform, ui.BackClicked);
        env.AddComponent<EnvPhotonHelper>();

        // The areas run in this order after the shared objects; BuildOtherVenue runs
        // BuildAuditorium after BuildVenue, and it looks up PlayerSpawn from this method, the
        // EmojiManager from the talk area and VoiceBar from the voice area.
        BuildVenueRooms(env.transform);
        BuildVenueTalk(env.transform);
        // BuildVenueVoice reads its spinner objects back with bar.Find and stops early in the
        // auditorium, where BuildAuditorium adds a broadcast voice helper instead.
        BuildVenueVoice(env.transform);
        BuildVenueContent(env.transform);
        BuildVenueAround(env.transform);
    }
}
