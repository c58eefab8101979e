// Stand-in for Photon PUN 2's client API: PhotonNetwork, PhotonView, RPCs, MonoBehaviourPun(Callbacks),
// PhotonTransformView and the server settings. Operations go to the in-process server (PhotonServer) and
// their results and callbacks come back on a later frame, as over the network.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public enum PunLogLevel { ErrorsOnly, Full }
    public enum RpcTarget { All, Others }
    public enum OwnershipOption { Fixed, Takeover }
    public enum ViewSynchronization { Unreliable }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
        public PunLogLevel PunLogging = PunLogLevel.ErrorsOnly;
    }

    public struct PhotonMessageInfo
    {
        public readonly Player Sender;
        internal PhotonMessageInfo(Player sender) { Sender = sender; }
    }

    public static class PhotonNetwork
    {
        public static ServerSettings PhotonServerSettings = new ServerSettings();
        public static bool AutomaticallySyncScene, UseAlternativeUdpPorts;
        public static int SendRate, SerializationRate;

        static PhotonNetwork()
        {
            Engine.resetting += () =>
            {
                PhotonServerSettings = new ServerSettings();
                AutomaticallySyncScene = UseAlternativeUdpPorts = false;
                SendRate = SerializationRate = 0;
            };
        }

        public static Player LocalPlayer => PhotonServer.local;
        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value; }
        public static bool IsConnected => PhotonServer.state != PhotonServer.State.Disconnected;
        public static Room CurrentRoom => PhotonServer.room;
        public static TypedLobby CurrentLobby => TypedLobby.Default;
        public static bool IsMasterClient => CurrentRoom != null && CurrentRoom.masterActor == LocalPlayer.ActorNumber;
        public static Player MasterClient => CurrentRoom?.GetPlayer(CurrentRoom.masterActor);
        public static Player[] PlayerList => CurrentRoom?.Players.Values.OrderBy(p => p.ActorNumber).ToArray() ?? new Player[0];
        public static int CountOfRooms => PhotonServer.rooms.Count;
        public static int CountOfPlayers => PhotonServer.rooms.Sum(r => r.PlayerCount) + (IsConnected && CurrentRoom == null ? 1 : 0);

        /// <summary>The project's addition: send and serialization rates from a period in milliseconds.</summary>
        public static void GARRANEXSetSendSerializationPeriod(int periodMs)
        {
            SendRate = 1000 / periodMs;
            SerializationRate = 1000 / periodMs;
        }

        /// <summary>
        /// Nothing in PhotonServerSettings.AppSettings is read. Unlike PUN, which goes through the
        /// name server and fails without an app id, this moves from Connecting to Master on a later
        /// frame whatever the settings hold.
        /// </summary>
        public static bool ConnectUsingSettings()
        {
            if (PhotonServer.state != PhotonServer.State.Disconnected)
            {
                Debug.LogWarning($"ConnectUsingSettings: already {PhotonServer.state}");
                return false;
            }
            PhotonServer.state = PhotonServer.State.Connecting;
            PhotonServer.Post(ToMaster);
            return true;
        }

        static void ToMaster()
        {
            if (PhotonServer.state != PhotonServer.State.Connecting) return;
            PhotonServer.state = PhotonServer.State.Master;
            LocalPlayer.UserId ??= Guid.NewGuid().ToString();
            PhotonServer.Callbacks(t => t.OnConnectedToMaster());
        }

        public static void Disconnect() => PhotonServer.Drop(DisconnectCause.DisconnectByClientLogic);

        public static bool JoinLobby()
        {
            if (PhotonServer.state != PhotonServer.State.Lobby && !Ready("JoinLobby", PhotonServer.State.Master)) return false;
            PhotonServer.state = PhotonServer.State.Lobby;
            PhotonServer.Post(() =>
            {
                if (PhotonServer.state != PhotonServer.State.Lobby) return;
                PhotonServer.Callbacks(t => t.OnJoinedLobby());
                var list = PhotonServer.rooms.Where(r => r.IsVisible).Select(r => new RoomInfo(r, false)).ToList();
                if (list.Count > 0) PhotonServer.Callbacks(t => t.OnRoomListUpdate(list));
            });
            return true;
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) => PhotonServer.Join(roomName, roomOptions, true);
        public static bool JoinRoom(string roomName) => PhotonServer.Join(roomName, null, false);

        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (!Ready("LeaveRoom", PhotonServer.State.Joined)) return false;
            PhotonServer.state = PhotonServer.State.Leaving;
            PhotonServer.Post(() =>
            {
                if (PhotonServer.state != PhotonServer.State.Leaving) return;
                PhotonServer.LeaveCurrent();
                PhotonServer.state = PhotonServer.State.Connecting;
                PhotonServer.Callbacks(t => t.OnLeftRoom());
                PhotonServer.Post(ToMaster);
            });
            return true;
        }

        /// <summary>Loads the scene; the master client of a synced room also sets it for the others. Incoming
        /// messages wait until the scene is loaded.</summary>
        public static void LoadLevel(string levelName)
        {
            if (AutomaticallySyncScene && IsMasterClient) CurrentRoom.CustomProperties["loadedScene"] = levelName;
            PhotonServer.pauseFrame = Time.frameCount;
            SceneManager.LoadScene(levelName);
        }

        public static bool SetMasterClient(Player masterClientPlayer)
        {
            var r = CurrentRoom;
            if (r == null || masterClientPlayer == null || r.GetPlayer(masterClientPlayer.ActorNumber) != masterClientPlayer) return false;
            PhotonServer.Post(() => PhotonServer.SwitchMaster(r, masterClientPlayer.ActorNumber));
            return true;
        }

        /// <summary>An empty disableGroups array leaves every group, an empty enableGroups array enters them all (as in PUN).</summary>
        public static void SetInterestGroups(byte[] disableGroups, byte[] enableGroups)
        {
            var g = PhotonServer.groups;
            if (disableGroups != null)
            {
                if (disableGroups.Length == 0) g.Clear();
                else foreach (var b in disableGroups) g.Remove(b);
            }
            if (enableGroups != null)
            {
                if (enableGroups.Length == 0) for (int b = 1; b < 256; b++) g.Add((byte)b);
                else foreach (var b in enableGroups) g.Add(b);
            }
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (CurrentRoom == null || PhotonServer.state != PhotonServer.State.Joined)
            {
                Debug.LogError($"Instantiate {prefabName}: not in a room");
                return null;
            }
            if (!(Resources.Load(prefabName) is GameObject))
            {
                Debug.LogError($"Instantiate {prefabName}: no such prefab in Resources");
                return null;
            }
            var spawn = new PhotonServer.Spawn { owner = LocalPlayer.ActorNumber, prefab = prefabName, position = position, rotation = rotation, group = group };
            CurrentRoom.spawns.Add(spawn);
            return PhotonServer.Create(spawn);
        }

        public static void Destroy(GameObject targetGo)
        {
            var spawn = CurrentRoom?.spawns.FirstOrDefault(s => s.go == targetGo && targetGo != null);
            if (spawn == null || spawn.owner != LocalPlayer.ActorNumber && !IsMasterClient)
            {
                Debug.LogError($"PhotonNetwork.Destroy {targetGo}: neither its owner nor the master client");
                return;
            }
            CurrentRoom.spawns.Remove(spawn);
            Object.Destroy(targetGo);
        }

        static bool Ready(string operation, PhotonServer.State needed)
        {
            if (PhotonServer.state == needed) return true;
            Debug.LogError($"{operation} failed. Client is {PhotonServer.state}, not {needed}.");
            return false;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        public enum ObservableSearch { Manual, AutoFindAll }

        public byte Group;
        public OwnershipOption OwnershipTransfer = OwnershipOption.Fixed;
        public ViewSynchronization Synchronization = ViewSynchronization.Unreliable;
        public ObservableSearch observableSearch = ObservableSearch.AutoFindAll;
        public List<Component> ObservedComponents = new List<Component>();
        internal int ownerActorNr;

        /// <summary>The owning player; a scene view (no owner, or one who left) belongs to the master client.</summary>
        public Player Owner
        {
            get
            {
                var r = PhotonNetwork.CurrentRoom;
                return r?.GetPlayer(ownerActorNr) ?? PhotonNetwork.MasterClient;
            }
        }

        public bool IsMine => PhotonNetwork.CurrentRoom != null && Owner == PhotonNetwork.LocalPlayer;

        public void RequestOwnership()
        {
            if (OwnershipTransfer == OwnershipOption.Fixed)
            {
                Debug.LogWarning($"RequestOwnership of {name}: its ownership is fixed");
                return;
            }
            var r = PhotonNetwork.CurrentRoom;
            var me = PhotonNetwork.LocalPlayer;
            PhotonServer.Post(() => { if (PhotonNetwork.CurrentRoom == r) ownerActorNr = me.ActorNumber; });
        }

        /// <summary>All: runs here at once and goes to the others of the view's interest group; Others: only sent.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!PhotonServer.CanSend(methodName)) return;
            PhotonServer.Record(this, methodName, target, null, parameters);
            if (target == RpcTarget.All) PhotonServer.Execute(this, methodName, parameters, PhotonNetwork.LocalPlayer);
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (!PhotonServer.CanSend(methodName)) return;
            PhotonServer.Record(this, methodName, null, targetPlayer, parameters);
            if (targetPlayer == PhotonNetwork.LocalPlayer) PhotonServer.Execute(this, methodName, parameters, PhotonNetwork.LocalPlayer);
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        PhotonView pvCache;
        public PhotonView photonView
        {
            get
            {
                if (pvCache == null) pvCache = GetComponent<PhotonView>();
                return pvCache;
            }
        }
    }

    /// <summary>Gets PUN's callbacks while enabled; they arrive on the frame after the operation, from the network.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable() => PhotonServer.AddTarget(this);
        public virtual void OnDisable() => PhotonServer.targets.Remove(this);

        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnErrorInfo(ErrorInfo errorInfo) { }
    }

    /// <summary>
    /// Only the rotation flag is kept. Unlike PUN's PhotonTransformView, this class serializes
    /// nothing, so position and rotation are never sent to or taken from other players.
    /// </summary>
    public class PhotonTransformView : MonoBehaviourPun
    {
        public bool m_SynchronizeRotation = true;
    }
}
