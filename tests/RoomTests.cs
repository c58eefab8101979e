// Jobs B1-B9: staging, spawning, moving, syncing, switching rooms, private rooms, leaving, who is here.
using System.Linq;
using System.Text.Json.Nodes;
using agora_gaming_rtc;
using CodeStage.AntiCheat.Storage;
using Photon.Pun;
using Photon.Realtime;
using StandIn.Backend;
using TMPro;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class RoomTests : VenueTest, System.IDisposable
{
    public new void Dispose() { Dump(); log.WriteLine("ERRORS"); foreach (var e in Engine.errors) log.WriteLine(e); base.Dispose(); }
    readonly ITestOutputHelper log;
    public RoomTests(ITestOutputHelper log) { this.log = log; }

    void Dump()
    {
        foreach (var l in Engine.output) log.WriteLine(l);
    }

    static GameObject Me => PlayerAnimationManager.instance.gameObject;

    static void Enter(string zone, string message = "OnTriggerEnter") =>
        Engine.Trigger(message, Find(zone).GetComponent<Collider>(), Me.GetComponent<CharacterController>());

    static string Room => PhotonNetwork.CurrentRoom?.Name;

    /// <summary>A remote player in the local player's room, with their avatar standing at the position.</summary>
    static GameObject RemoteAvatar(string nickName, Vector3 position, string category = null)
    {
        var player = PhotonServer.AddRemotePlayer(null, nickName, category == null ? null : new Hashtable { ["c"] = category });
        PhotonServer.Instantiate(player, "GARRANEXAvatars/" + Scenes.AvatarNames[0], position, Quaternion.identity);
        GameObject avatar = null;
        Until(() => (avatar = Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.Owner == player)?.gameObject) != null);
        return avatar;
    }

    [Fact]
    public void PickedAvatarIsSpawnedAndKept()
    {
        SignIn("MEMBER-KEY-1");
        var holder = Find("AvatarHolder").transform;
        Click("NextAvatarButton");
        Engine.Run(0.5f);
        Click("NextAvatarButton");
        Engine.Run(0.5f);
        string picked = holder.GetChild(0).name;
        Until(() => Find("GoButton").GetComponent<UnityEngine.UI.Button>().interactable);
        Click("GoButton");
        Until(() => ActiveScene == Scenes.Venue && PlayerAnimationManager.instance != null);
        Assert.Equal(picked, Me.name);

        Click("BackButton");
        Until(() => ActiveScene == "StagingScene");
        Engine.Steps(2);
        Assert.Equal(picked, Find("AvatarHolder").transform.GetChild(0).name);
        Click("SuggestAvatarButton");
        Engine.Steps(2);
        string suggested = Find("AvatarHolder").transform.GetChild(0).name;
        log.WriteLine(picked + " " + suggested);
        Until(() => Find("GoButton").GetComponent<UnityEngine.UI.Button>().interactable);
        Click("GoButton");
        Until(() => ActiveScene == Scenes.Venue && PlayerAnimationManager.instance != null);
        Assert.Equal(suggested, Me.name);
        Click("BackButton");
        Until(() => ActiveScene == "StagingScene");
        Engine.Steps(2);
        Assert.Equal(suggested, Find("AvatarHolder").transform.GetChild(0).name);
    }

    static void Go()
    {
        Until(() => Find("GoButton").GetComponent<UnityEngine.UI.Button>().interactable);
        Click("GoButton");
    }

    [Fact]
    public void GoJoinsTheFirstDimensionWithRoom()
    {
        BackendServer.SetRemoteConfig("playersPerDimension", 3);
        PhotonServer.AddRoom("MainCourtDemo 1", 3, scene: Scenes.Venue);
        PhotonServer.AddRoom("MainCourtDemo 2", 2, scene: Scenes.Venue);
        PhotonServer.AddRoom("MainCourtDemo 3", 1, scene: Scenes.Venue);
        EnterVenue();
        Assert.Equal("MainCourtDemo 2", Room);
        Assert.Equal(3, PhotonNetwork.CurrentRoom.PlayerCount);
    }

    [Fact]
    public void SinglePlayerModeStaysInTheVenue()
    {
        SignIn("MEMBER-KEY-1");
        Until(() => Find("GoButton").GetComponent<UnityEngine.UI.Button>().interactable);
        Click("SinglePlayerButton");
        Until(() => ActiveScene == Scenes.Venue && PlayerAnimationManager.instance != null);
        Engine.Run(30);
        Assert.Equal(Scenes.Venue, ActiveScene);
        Assert.Null(Me.GetComponent<PhotonView>());
        Assert.True(Find("ObserverModeLabel").activeSelf);
    }

    [Fact]
    public void AvatarsSpawnWithNameTagColourMarkerAndLayer()
    {
        EnterVenue();
        var tag = Me.transform.Find("playerNameObj").gameObject;
        Assert.Equal("Alex Tan", tag.GetComponentInChildren<TextMeshPro>(true).text);
        Assert.False(tag.activeSelf);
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
        Assert.Equal(indicator.backgroundSpriteR.size.x + indicator.indicatorPadding, indicator.speechIndicatorSpriteR.size.x);
        Assert.Equal(LayerMask.NameToLayer("otherPlayer"), other.layer);
        Assert.Same(Find("OtherPlayers").transform, other.transform.parent);
        Assert.NotNull(other.transform.Find("OtherPlayerMarker(Clone)"));
    }

    static short[] Packet(Vector3 position, float speed, int state, bool speaking)
    {
        var p = PercentPositionHelper.instance.GetPercentPosition(position);
        return new short[] { (short)Mathf.Round(p.x * 100), (short)Mathf.Round(p.y * 100), (short)Mathf.Round(p.z * 100), 900, (short)(speed * 100), 0, (short)state, (short)(speaking ? 1 : 0) };
    }

    [Fact]
    public void MovementIsSentAndRemoteAvatarsFollowTheirPackets()
    {
        EnterVenue();
        var sync = Find("SyncRPCHelper").GetComponent<PhotonView>();
        Engine.Run(1.5f);
        var mine = PhotonServer.sent.Last(r => r.method == "ReceiveDataIG");
        Assert.Equal(GARRANEXPlayerSyncScript.defaultInterestGroup, mine.group);
        Assert.Equal(Packet(Me.transform.position, 0, 0, false)[0], ((short[])mine.args[0])[0]);

        var other = RemoteAvatar("Bea Lim", Vector3.zero);
        var bea = other.GetComponent<PhotonView>().Owner;
        PhotonServer.Rpc(bea, sync, "ReceiveDataIG", 222, Packet(new Vector3(10, 0, 20), 1, 0, true));
        Engine.Run(0.5f);
        Assert.InRange(other.transform.position.x, 3f, 7f);
        Engine.Run(1);
        Assert.True(Vector3.Distance(new Vector3(10, 0, 20), other.transform.position) < 0.05f);
        Assert.Equal(1f, other.GetComponent<Animator>().GetFloat("Speed"), 2);
        Assert.True(other.transform.Find("playerNameObj/SpeechIndicator").gameObject.activeSelf);

        // the stage zone has an interest group of its own: packets in other groups no longer arrive
        Enter("StageZone");
        Engine.Step();
        RemoteAvatar("Cal Ong", Vector3.zero);
        Assert.Equal(5, PhotonServer.sent.Last(r => r.method == "ReceiveDataIG").group);
        PhotonServer.Rpc(bea, sync, "ReceiveDataIG", 222, Packet(new Vector3(-10, 0, 0), 0, 0, false));
        Engine.Run(1.5f);
        Assert.True(Vector3.Distance(new Vector3(10, 0, 20), other.transform.position) < 0.05f);
        PhotonServer.Rpc(bea, sync, "ReceiveDataIG", 5, Packet(new Vector3(-10, 0, 0), 0, 0, false));
        Engine.Run(1.5f);
        Assert.True(Vector3.Distance(new Vector3(-10, 0, 0), other.transform.position) < 0.05f);
        Enter("StageZone", "OnTriggerExit");
        Engine.Step();
        Assert.Equal(222, PhotonServer.sent.Last(r => r.method == "ReceiveDataIG").group);

        foreach (Transform prop in Find("NetworkedProps").transform)
        {
            Assert.Equal(OwnershipOption.Takeover, prop.GetComponent<PhotonView>().OwnershipTransfer);
            Assert.True(prop.GetComponent<PhotonTransformView>().m_SynchronizeRotation);
        }
    }
}
