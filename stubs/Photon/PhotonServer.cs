// Stand-in for the Photon cloud: the in-process server with its rooms and the other players, the message
// pump that delivers what the network would deliver on later frames, and the host's API to play the other side.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    /// <summary>The host side of the Photon stand-in: rooms in the lobby, remote players, their objects and RPCs.</summary>
    public static class PhotonServer
    {
        internal enum State { Disconnected, Connecting, Master, Lobby, Joining, Joined, Leaving, Disconnecting }

        /// <summary>An object instantiated over the network, cached in its room for late joiners.</summary>
        internal class Spawn { public int owner; public string prefab; public Vector3 position; public Quaternion rotation; public byte group; public GameObject go; }

        /// <summary>An RPC this client sent: its view, method, target (or target player), interest group and arguments.</summary>
        public class SentRpc { public PhotonView view; public string method; public RpcTarget? target; public Player to; public byte group; public object[] args; }

        class Pump : MonoBehaviour
        {
            void Update() => Dispatch();
        }

        internal static readonly List<Room> rooms = new List<Room>();
        internal static readonly List<MonoBehaviourPunCallbacks> targets = new List<MonoBehaviourPunCallbacks>();
        internal static readonly HashSet<byte> groups = new HashSet<byte>();
        static readonly List<(int frame, Action action)> queue = new List<(int, Action)>();
        internal static State state;
        internal static Player local;
        internal static Room room;
        internal static int pauseFrame = -1;
        static Pump pump;

        /// <summary>Every RPC the local client sent, in order.</summary>
        public static readonly List<SentRpc> sent = new List<SentRpc>();

        static PhotonServer()
        {
            Engine.resetting += Reset;
            Reset();
        }

        static void Reset()
        {
            rooms.Clear(); targets.Clear(); groups.Clear(); queue.Clear(); sent.Clear();
            state = State.Disconnected;
            local = new Player { isLocal = true };
            room = null;
            pauseFrame = -1;
            pump = null;
        }

        // ---- host API ----

        /// <summary>A room of other players, as the lobby lists it; scene is the level its master client loaded.</summary>
        public static Room AddRoom(string name, int playerCount, bool isOpen = true, bool isVisible = true, int maxPlayers = 0, string scene = null)
        {
            var r = new Room(name, new RoomOptions { IsOpen = isOpen, IsVisible = isVisible, MaxPlayers = maxPlayers });
            rooms.Add(r);
            if (scene != null) r.CustomProperties["loadedScene"] = scene;
            for (int i = 0; i < playerCount; i++) Enter(r, new Player { NickName = "Player " + (i + 1), UserId = Guid.NewGuid().ToString() });
            ListChanged(r, false);
            return r;
        }

        /// <summary>Another player joins a room (the current one when roomName is null; a new one if it doesn't exist).</summary>
        public static Player AddRemotePlayer(string roomName, string nickName, Hashtable props = null, string userId = null)
        {
            var r = roomName == null ? room : rooms.FirstOrDefault(x => x.Name == roomName) ?? AddRoom(roomName, 0);
            var p = new Player { NickName = nickName, UserId = userId ?? Guid.NewGuid().ToString() };
            if (props != null) Merge(p.CustomProperties, props);
            Enter(r, p);
            if (room == r) Post(() => { if (room == r) Callbacks(t => t.OnPlayerEnteredRoom(p)); });
            ListChanged(r, false);
            return p;
        }

        /// <summary>The player leaves their room: their objects go, and the master client passes on if it was them.</summary>
        public static void RemovePlayer(Player player)
        {
            var r = player.room;
            if (r == null || player.isLocal) return;
            void Go()
            {
                bool wasMaster = r.masterActor == player.ActorNumber;
                Leave(r, player);
                foreach (var s in r.spawns.Where(s => s.owner == player.ActorNumber).ToList())
                {
                    r.spawns.Remove(s);
                    if (s.go) Object.Destroy(s.go);
                }
                if (room != r) return;
                Callbacks(t => t.OnPlayerLeftRoom(player));
                if (wasMaster) Callbacks(t => t.OnMasterClientSwitched(r.GetPlayer(r.masterActor)));
            }
            if (room == r) Post(Go);
            else
            {
                Go();
                ListChanged(r, !rooms.Contains(r));
            }
        }

        /// <summary>A remote player instantiates a prefab; clients in the room (or joining later) get the object.</summary>
        public static void Instantiate(Player owner, string prefabName, Vector3 position, Quaternion rotation, byte group = 0)
        {
            var r = owner.room;
            var s = new Spawn { owner = owner.ActorNumber, prefab = prefabName, position = position, rotation = rotation, group = group };
            r.spawns.Add(s);
            if (room == r) Post(() => { if (room == r && r.spawns.Contains(s)) Create(s); });
        }

        /// <summary>A remote player calls an RPC on a view; it arrives next frame if this client is in the room and in that interest group (0: everyone).</summary>
        public static void Rpc(Player sender, PhotonView view, string method, byte group, params object[] args)
        {
            var r = sender.room;
            if (room != r || group != 0 && !groups.Contains(group)) return;
            Post(() => { if (room == r && view) Execute(view, method, args, sender); });
        }

        /// <summary>The connection is lost (or closed by the client): leaves the room, then OnDisconnected.</summary>
        public static void Drop(DisconnectCause cause = DisconnectCause.ClientTimeout)
        {
            if (state == State.Disconnected || state == State.Disconnecting) return;
            state = State.Disconnecting;
            Post(() =>
            {
                bool wasInRoom = room != null;
                if (wasInRoom) LeaveCurrent();
                state = State.Disconnected;
                if (wasInRoom) Callbacks(t => t.OnLeftRoom());
                Callbacks(t => t.OnDisconnected(cause));
            });
        }

        /// <summary>The server reports an error to the client (ErrorInfo event); it arrives next frame.</summary>
        public static void SendErrorInfo(string info) => Post(() => Callbacks(t => t.OnErrorInfo(new ErrorInfo(info))));

        // ---- server side ----

        static void Enter(Room r, Player p)
        {
            p.room = r;
            p.ActorNumber = r.nextActor++;
            r.Players[p.ActorNumber] = p;
            if (r.masterActor == 0) r.masterActor = p.ActorNumber;
        }

        static void Leave(Room r, Player p)
        {
            r.Players.Remove(p.ActorNumber);
            p.room = null;
            if (r.Players.Count == 0) rooms.Remove(r);
            else if (r.masterActor == p.ActorNumber) r.masterActor = r.Players.Keys.Min();
        }

        static void ListChanged(Room r, bool removed)
        {
            if (state != State.Lobby || !r.IsVisible) return;
            var list = new List<RoomInfo> { new RoomInfo(r, removed) };
            Post(() => { if (state == State.Lobby) Callbacks(t => t.OnRoomListUpdate(list)); });
        }

        internal static bool Join(string name, RoomOptions options, bool create)
        {
            if (state != State.Master && state != State.Lobby)
            {
                Debug.LogError($"JoinRoom failed. Client is {state}, not on the master server.");
                return false;
            }
            var before = state;
            state = State.Joining;
            Post(() =>
            {
                if (state != State.Joining) return;
                var r = rooms.FirstOrDefault(x => x.Name == name);
                short code = 0;
                string message = null;
                if (r == null && !create) (code, message) = (1, "no such room");
                else if (r != null && !r.IsOpen) (code, message) = (2, "room closed");
                else if (r != null && r.maxPlayers > 0 && r.PlayerCount >= r.maxPlayers) (code, message) = (3, "room full");
                if (code != 0)
                {
                    state = before;
                    Callbacks(t => t.OnJoinRoomFailed(code, message));
                    return;
                }
                if (r == null) rooms.Add(r = new Room(name, options));
                Enter(r, local);
                room = r;
                state = State.Joined;
                groups.Clear();
                if (PhotonNetwork.AutomaticallySyncScene && r.masterActor != local.ActorNumber && r.CustomProperties["loadedScene"] is string scene)
                    PhotonNetwork.LoadLevel(scene);
                Callbacks(t => t.OnJoinedRoom());
                foreach (var s in r.spawns.ToList()) Post(() => { if (room == r && r.spawns.Contains(s)) Create(s); });
            });
            return true;
        }

        /// <summary>The local client leaves its room: its own objects leave the room's cache, every networked object here is destroyed.</summary>
        internal static void LeaveCurrent()
        {
            var r = room;
            foreach (var s in r.spawns.ToList())
            {
                if (s.go) Object.Destroy(s.go);
                s.go = null;
                if (s.owner == local.ActorNumber) r.spawns.Remove(s);
            }
            Leave(r, local);
            local.ActorNumber = -1;
            room = null;
            groups.Clear();
        }

        internal static void SwitchMaster(Room r, int actor)
        {
            if (room != r || !r.Players.ContainsKey(actor)) return;
            r.masterActor = actor;
            var p = r.Players[actor];
            Callbacks(t => t.OnMasterClientSwitched(p));
        }

        internal static GameObject Create(Spawn s)
        {
            GameObject go = null;
            Engine.Build(() =>
            {
                go = (GameObject)Object.Instantiate(Resources.Load(s.prefab) as GameObject, s.position, s.rotation);
                foreach (var view in go.GetComponentsInChildren<PhotonView>(true))
                {
                    view.ownerActorNr = s.owner;
                    view.Group = s.group;
                }
            });
            s.go = go;
            return go;
        }

        internal static void Merge(Hashtable into, Hashtable changes)
        {
            foreach (DictionaryEntry e in changes)
            {
                if (e.Value == null) into.Remove(e.Key);
                else into[e.Key] = e.Value;
            }
        }

        // ---- RPCs ----

        internal static bool CanSend(string method)
        {
            if (state == State.Joined) return true;
            Debug.LogWarning($"RPC {method}: not in a room, not sent");
            return false;
        }

        internal static void Record(PhotonView view, string method, RpcTarget? target, Player to, object[] args)
        {
            object Copy(object o) => o is Hashtable h ? new Hashtable(h) : o is Array a ? a.Clone() : o;
            sent.Add(new SentRpc { view = view, method = method, target = target, to = to, group = view.Group, args = (args ?? new object[0]).Select(Copy).ToArray() });
        }

        /// <summary>Calls the [PunRPC] method of that name on every component of the view's object whose parameters
        /// fit the arguments (with an optional trailing PhotonMessageInfo).</summary>
        internal static void Execute(PhotonView view, string method, object[] args, Player sender)
        {
            args ??= new object[0];
            bool found = false;
            foreach (var mb in view.GetComponents<MonoBehaviour>())
            {
                foreach (var m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name != method || !m.IsDefined(typeof(PunRPC), true)) continue;
                    var ps = m.GetParameters();
                    var call = ps.Length == args.Length + 1 && ps[^1].ParameterType == typeof(PhotonMessageInfo)
                        ? args.Append(new PhotonMessageInfo(sender)).ToArray() : args;
                    if (ps.Length != call.Length || ps.Where((p, i) => call[i] == null ? p.ParameterType.IsValueType : !p.ParameterType.IsInstanceOfType(call[i])).Any()) continue;
                    found = true;
                    try { m.Invoke(mb, call); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    break;
                }
            }
            if (!found) Debug.LogError($"RPC {method}: no [PunRPC] method on {view.name} takes ({string.Join(", ", args.Select(a => a?.GetType().Name ?? "null"))})");
        }

        // ---- the message pump ----

        /// <summary>Queues what the network delivers: it runs on a later frame (not this one).</summary>
        internal static void Post(Action action)
        {
            if (!pump)
            {
                var go = new GameObject("PhotonPump");
                Object.DontDestroyOnLoad(go);
                pump = go.AddComponent<Pump>();
            }
            queue.Add((Time.frameCount, action));
        }

        static void Dispatch()
        {
            while (queue.Count > 0 && queue[0].frame < Time.frameCount && pauseFrame != Time.frameCount)
            {
                var action = queue[0].action;
                queue.RemoveAt(0);
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void AddTarget(MonoBehaviourPunCallbacks t)
        {
            if (!targets.Contains(t)) targets.Add(t);
        }

        internal static void Callbacks(Action<MonoBehaviourPunCallbacks> call)
        {
            foreach (var t in targets.ToList())
            {
                if (!t || !targets.Contains(t)) continue;
                try { call(t); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
