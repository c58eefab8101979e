// The voice area of the scene set-up: in every venue scene the push-to-talk and mute-all buttons; proximity
// and multi-channel voice in the venue's rooms, with a door from the main court to the auditorium; the
// auditorium, whose stage makes its speaker a broadcaster; and the voice test screen.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
    public const string Auditorium = "AuditoriumScene", VoiceTest = "VoiceTestScene";

    static partial void RegisterVoice()
    {
        Engine.RegisterScene(Auditorium, () => BuildOtherVenue(BuildAuditorium));
        Engine.RegisterScene(VoiceTest, () =>
        {
            var screen = Root("VoiceTestScreen");
            var hello = screen.AddComponent<HelloUnity3D>();
            hello.mChannelNameInputField = Child<InputField>("ChannelNameInput", screen.transform);
            hello.mShownMessage = Child<Text>("ShownMessage", screen.transform);
            hello.versionText = Child<Text>("VersionText", screen.transform);
            hello.joinChannel = Child<Button>("JoinButton", screen.transform);
            hello.leaveChannel = Child<Button>("LeaveButton", screen.transform);
            hello.muteButton = Child<Button>("MuteButton", screen.transform);
            Child<Text>("MuteLabel", hello.muteButton.transform).text = "Mute";
        });
    }

    static partial void BuildVenueVoice(Transform env)
    {
        var bar = Obj("VoiceBar", env).transform;
        var ptt = Child<PTTScript>("PTTButton", bar);
        ptt.mutedIcon = Obj("PTTMutedIcon", ptt.transform);
        ptt.activeIcon = Obj("PTTActiveIcon", ptt.transform, false);
        var muteAll = Child<GlobalVoiceMuteScript>("MuteOthersButton", bar);
        muteAll.mutedIcon = Obj("MutedIcon", muteAll.transform, false);
        muteAll.activeIcon = Obj("ActiveIcon", muteAll.transform);
        Obj("PTTSpinner", bar, false);
        Obj("MuteOthersSpinner", bar, false);

        string scene = SceneManager.GetActiveScene().name;
        if (scene == Auditorium) return;
        var voice = Child<AgoraVoiceHelper>("AgoraVoice", env);
        voice.PTTButtonObj = ptt.gameObject;
        voice.MuteOthersButtonObj = muteAll.gameObject;
        voice.PTT_Spinner = bar.Find("PTTSpinner").gameObject;
        voice.MuteOthers_Spinner = bar.Find("MuteOthersSpinner").gameObject;
        Child<AgoraTokenHelper>("AgoraToken", env);

        // large spaces: voice channels by grid cell, counted from the venue's south-west corner
        var grid = Child<AgoraMultiChannelHelper>("MultiChannelVoice", env);
        grid.origin = Obj("VoiceGridOrigin", env).transform;
        grid.origin.position = new Vector3(-100, 0, -100);
        grid.increment = 20;

        if (scene != Venue) return;
        var door = Child<BoxCollider>("AuditoriumDoor", env);
        door.isTrigger = true;
        door.transform.position = new Vector3(0, 0, -30);
        var goTo = door.gameObject.AddComponent<GoToSceneHelper>();
        goTo.targetScene = Auditorium;
        var enter = door.gameObject.AddComponent<TriggerHelper>();
        enter.onEnterCallback = new UnityEvent();
        enter.onEnterCallback.AddListener(goTo.GoToTargetScene);
    }

    /// <summary>The auditorium: a venue scene where the visitor sits in the audience until they go on stage.</summary>
    static void BuildAuditorium(Transform env)
    {
        // the visitor starts seated (LargeAudiHelper's proxy); the avatar is spawned on going to the stage
        Object.DestroyImmediate(env.Find("PlayerSpawn").gameObject);
        var emoji = env.GetComponentInChildren<EmojiManager>(true);

        var stage = emoji.gameObject.AddComponent<LargeAudiHelper>();
        stage.exactSpawnPosition = Obj("Seat", env).transform;
        stage.exactSpawnPosition.position = new Vector3(0, 0, -10);
        stage.mySpawnObj = Obj("StageSpot1", env).transform;
        stage.mySpawnObj.position = new Vector3(-2, 1, 10);
        stage.mySpawnObj2 = Obj("StageSpot2", env).transform;
        stage.mySpawnObj2.position = new Vector3(2, 1, 10);
        stage.goToStageTrigger = Button("GoToStageButton", env, stage.GoToStage).gameObject;
        stage.takeASeatTrigger = Button("TakeASeatButton", env, stage.TakeASeat).gameObject;
        stage.emojiCanvasRef = env.Find("EmojiBar")?.gameObject ?? Obj("EmojiBar", env);

        var bar = env.Find("VoiceBar");
        var voice = Child<BroadcastVoiceHelper>("BroadcastVoice", env);
        voice.PTTButtonObj = bar.Find("PTTButton").gameObject;
        voice.MuteOthersButtonObj = bar.Find("MuteOthersButton").gameObject;
        voice.PTT_Spinner = bar.Find("PTTSpinner").gameObject;
        voice.MuteOthers_Spinner = bar.Find("MuteOthersSpinner").gameObject;

        var zone = Child<BoxCollider>("Stage", env);
        zone.isTrigger = true;
        zone.transform.position = new Vector3(0, 1, 10);
        zone.gameObject.AddComponent<BroadcastRoleTrigger>();
        zone.gameObject.AddComponent<AudiVoiceTrigger>();
    }
}
