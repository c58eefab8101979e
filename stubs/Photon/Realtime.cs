// Stand-in for Photon Realtime (players, rooms, room options, settings) and ExitGames.Client.Photon
// (Hashtable, DebugLevel): plain state kept by the in-process server of PhotonServer.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a dictionary whose indexer returns null for a missing key, enumerated as DictionaryEntry.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        internal Hashtable(IDictionary<object, object> source) : base(source) { }

        public new object this[object key]
        {
            get => TryGetValue(key, out var v) ? v : null;
            set => base[key] = value;
        }

        public new IEnumerator<DictionaryEntry> GetEnumerator()
        {
            foreach (var pair in (Dictionary<object, object>)this) yield return new DictionaryEntry(pair.Key, pair.Value);
        }
    }

    public enum DebugLevel : byte { OFF, ERROR, ALL }
}

namespace Photon.Realtime
{
    public enum DisconnectCause { DisconnectByClientLogic, ClientTimeout }

    public class AppSettings
    {
        public string AppIdChat = "", FixedRegion;
        public ExitGames.Client.Photon.DebugLevel NetworkLogging = ExitGames.Client.Photon.DebugLevel.ERROR;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class ErrorInfo
    {
        public readonly string Info;
        internal ErrorInfo(string info) { Info = info; }
    }

    public class RoomOptions
    {
        public bool IsVisible { get; set; } = true;
        public bool IsOpen { get; set; } = true;
        public int MaxPlayers;
        public int PlayerTtl;
        public bool PublishUserId, DeleteNullProperties;
    }

    /// <summary>A room as the lobby lists it (a copy taken when the list was sent).</summary>
    public class RoomInfo
    {
        public bool RemovedFromList;
        protected string name;
        protected bool isOpen = true, isVisible = true;
        int playerCount;

        internal RoomInfo(string name) { this.name = name; }
        internal RoomInfo(Room room, bool removed)
        {
            name = room.Name; isOpen = room.IsOpen; isVisible = room.IsVisible;
            playerCount = room.PlayerCount; RemovedFromList = removed;
        }

        public string Name => name;
        public bool IsOpen => isOpen;
        public bool IsVisible => isVisible;
        public virtual int PlayerCount => playerCount;
    }

    /// <summary>A room on the in-process server; the local client's CurrentRoom is the server's room itself.</summary>
    public class Room : RoomInfo
    {
        public readonly Dictionary<int, Player> Players = new Dictionary<int, Player>();
        public Hashtable CustomProperties { get; } = new Hashtable();
        internal int maxPlayers, masterActor, nextActor = 1;
        internal readonly List<PhotonServer.Spawn> spawns = new List<PhotonServer.Spawn>();

        internal Room(string name, RoomOptions options) : base(name)
        {
            options ??= new RoomOptions();
            isOpen = options.IsOpen; isVisible = options.IsVisible; maxPlayers = options.MaxPlayers;
        }

        public override int PlayerCount => Players.Count;
        public Player GetPlayer(int id) => Players.TryGetValue(id, out var p) ? p : null;

        /// <summary>Sent to the server; everyone in the room (this client too) gets OnRoomPropertiesUpdate next frame.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            var changed = new Hashtable(propertiesToSet);
            PhotonServer.Post(() =>
            {
                PhotonServer.Merge(CustomProperties, changed);
                if (PhotonNetwork.CurrentRoom == this) PhotonServer.Callbacks(t => t.OnRoomPropertiesUpdate(changed));
            });
            return true;
        }
    }

    public class Player
    {
        public int ActorNumber { get; internal set; } = -1;
        public string NickName { get; set; } = "";
        public string UserId { get; internal set; }
        public Hashtable CustomProperties { get; } = new Hashtable();
        internal Room room;
        internal bool isLocal;

        /// <summary>Outside a room the values are kept at once; in a room they go through the server and everyone
        /// in it gets OnPlayerPropertiesUpdate next frame.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            var changed = new Hashtable(propertiesToSet);
            var r = room;
            if (r == null)
            {
                PhotonServer.Merge(CustomProperties, changed);
                return true;
            }
            PhotonServer.Post(() =>
            {
                if (room != r) return;
                PhotonServer.Merge(CustomProperties, changed);
                if (PhotonNetwork.CurrentRoom == r) PhotonServer.Callbacks(t => t.OnPlayerPropertiesUpdate(this, changed));
            });
            return true;
        }
    }

    public static class Extensions
    {
        public static string ToStringFull(this IDictionary origin) =>
            "{" + string.Join(", ", origin.Keys.Cast<object>().Select(k => $"({k?.GetType().Name}){k}=({origin[k]?.GetType().Name}){origin[k]}")) + "}";
    }
}
