// The rooms area of the scene set-up: staging's single-player button; in every venue scene the room
// switcher and its private-room panel, an interest-group zone, the participant list, the fly camera, auto
// mode and exit; the main court's portals (through the around area's call to action); the hall and
// private-room scenes; and the master widget of the --master build.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public static partial class Scenes
{
    public const string Hall = "HallScene", PrivateRoom = "PrivateRoomScene";

    /// <summary>The build with the master widget (the start's --master); each registration starts without it.</summary>
    public static bool masterWidget;

    static partial void RegisterRooms()
    {
        masterWidget = false;
        // the avatars' levels of detail, an imposter last
        foreach (string avatar in AvatarNames)
            ((GameObject)Resources.Load("GARRANEXAvatars/" + avatar)).AddComponent<LODGroup>()
                .SetLODs(new[] { new LOD(0.5f, null), new LOD(0.2f, null), new LOD(0.06f, null) });
        Engine.RegisterScene(Hall, () => BuildOtherVenue(env =>
        {
            Portal("CourtPortal", env, "MainCourtDemo", Venue, "Back to the main court?");
        }));
        Engine.RegisterScene(PrivateRoom, () => BuildOtherVenue(env =>
        {
            Child<PrivateRoomSceneHelper>("PrivateRoomInfo", env).roomIDInputField = Input("RoomIdInput", env);
            Portal("CourtPortal", env, "MainCourtDemo", Venue, "Back to the main court?");
        }));
    }

    /// <summary>The master widget lives across scenes and shows itself when a room is joined.</summary>
    static partial void BuildManagersRooms(Transform managers)
    {
        if (!masterWidget) return;
        var master = Child<GARRANEXMasterEnforcer>("MasterEnforcer", managers);
        master.isMasterIndicator = Obj("IsMasterIndicator", master.transform);
        master.notMasterIndicator = Obj("NotMasterIndicator", master.transform);
        master.dormantIndicator = Obj("DormantIndicator", master.transform, false);
        master.becomeMasterButton = Button("BecomeMasterButton", master.transform, master.BecomeMaster).gameObject;
    }

    /// <summary>Another venue scene: the venue's objects and its own.</summary>
    static void BuildOtherVenue(System.Action<Transform> extras)
    {
        BuildVenue();
        extras(GameObject.Find("Environment").transform);
    }

    static partial void BuildStagingRooms(Transform screen)
    {
        Button("SinglePlayerButton", screen, screen.GetComponent<PhotonStagingHelper>().LaunchSinglePlayer);
    }

    static partial void BuildVenueRooms(Transform env)
    {
        Child<Camera>("FlyCamera", env).gameObject.AddComponent<FlyCamera>();
        Child<AutoModeHelper>("AutoMode", env);
        Button("QuitButton", env, env.gameObject.AddComponent<ExitScript>().ExitClicked);
        Child<ImposterThresholdHelper>("ImposterThreshold", env);

        // switching rooms and the private-room panel
        var switcher = Child<RoomSwitcher>("RoomSwitcher", env);
        switcher.JoinStartPanel = Obj("JoinStartPanel", switcher.transform);
        switcher.JoinOnlyPanel = Obj("JoinOnlyPanel", switcher.transform);
        switcher.actionText1 = Label("ActionText1", switcher.JoinStartPanel.transform);
        switcher.actionText2 = Label("ActionText2", switcher.JoinStartPanel.transform);
        switcher.keyInputField = Input("RoomKeyInput", switcher.JoinStartPanel.transform);
        Button("StartPrivateRoomButton", switcher.JoinStartPanel.transform, switcher.OnStartPrivateRoomClicked);
        Button("JoinPrivateRoomButton", switcher.JoinStartPanel.transform, switcher.OnJoinPrivateRoomClicked);
        Button("CloseJoinPanelButton", switcher.JoinStartPanel.transform, switcher.HideJoinCreateUI);

        // the zone around the stage talks in an interest group of its own
        var stage = Child<BoxCollider>("StageZone", env);
        stage.isTrigger = true;
        stage.gameObject.AddComponent<EntryIGTrigger>().targetInterestGroup = 5;
        stage.gameObject.AddComponent<ExitIGTrigger>();

        // scene objects synced by their own views, taken over by whoever moves them
        var props = Obj("NetworkedProps", env).AddComponent<AdjustPhotonViewEditor>();
        for (int i = 0; i < 2; i++)
        {
            var prop = Obj("Prop" + i, props.transform);
            prop.AddComponent<Photon.Pun.PhotonView>();
            prop.AddComponent<Photon.Pun.PhotonTransformView>().m_SynchronizeRotation = false;
        }

        var people = Obj("ParticipantList", env, false);
        var list = people.AddComponent<ParticipantListHelper>();
        list.itemContainer = Obj("ParticipantItems", people.transform).transform;
        list.justYouText = Obj("JustYouText", people.transform);
        list.itemPrefab = Engine.Prefab("ParticipantItem", item =>
            item.AddComponent<ParticipantItemScript>().playerNameText = Label("ParticipantName", item.transform));
        Button("ParticipantsButton", env, () => people.SetActive(!people.activeSelf));

        if (SceneManager.GetActiveScene().name != Venue) return;
        // the main court: portals to the hall and the private rooms; back from them where you left
        env.GetComponent<EnvSceneReferences>().restartWhereYouLeft = true;
        var hallPortal = Portal("HallPortal", env, "Hall", Hall, "Go to the hall?");
        var sign = Child<WorldButtonScript>("HallSign", env);
        sign.myEvent = new UnityEvent();
        sign.myEvent.AddListener(hallPortal.SwitchRoomToTarget);
        sign.onEnterEvent = new UnityEvent();
        sign.onExitEvent = new UnityEvent();

        var pvt = Child<BoxCollider>("PrivateRoomsDoor", env);
        pvt.isTrigger = true;
        var pvtTrigger = pvt.gameObject.AddComponent<PrivateRoomSwitchTrigger>();
        pvtTrigger.roomPrefix = "Pvt";
        pvtTrigger.targetSceneName = PrivateRoom;
        pvtTrigger.actionText1 = "A room of your own?";
    }

    /// <summary>A walk-in portal: its call to action switches to the room and scene.</summary>
    static RoomSwitchButton Portal(string name, Transform env, string room, string scene, string message)
    {
        var collider = Child<BoxCollider>(name, env);
        collider.isTrigger = true;
        var portal = collider.gameObject.AddComponent<RoomSwitchButton>();
        portal.targetRoomName = room;
        portal.targetSceneName = scene;
        portal.messageText = message;
        portal.buttonText = "Go";
        portal.myEvent = new UnityEvent();
        return portal;
    }
}
