// Stand-in for Agora's voice service side: the remote users in each channel and their speaking levels,
// set by the host (tests, the start program), and the pump that delivers the SDK's callbacks on the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace agora_gaming_rtc
{
    /// <summary>The host side of the Agora stand-in.</summary>
    public static class AgoraHost
    {
        class Pump : MonoBehaviour
        {
            void Update() => Tick();
        }

        class Item { public IRtcEngine engine; public Action action; public int frame; public float at; }

        static readonly List<Item> queue = new List<Item>();
        static readonly Dictionary<string, List<uint>> users = new Dictionary<string, List<uint>>();
        static readonly Dictionary<uint, int> volumes = new Dictionary<uint, int>();
        static Pump pump;
        static uint nextUid;

        /// <summary>The engine GetEngine made, until IRtcEngine.Destroy (null then).</summary>
        public static IRtcEngine engine { get; internal set; }
        /// <summary>Microphones the recording device manager counts.</summary>
        public static int recordingDevices = 1;

        static AgoraHost()
        {
            Engine.resetting += Reset;
            Reset();
        }

        static void Reset()
        {
            if (engine != null) engine.destroyed = true;
            engine = null;
            queue.Clear(); users.Clear(); volumes.Clear();
            recordingDevices = 1;
            nextUid = 1000000;
            pump = null;
        }

        /// <summary>A remote user enters a channel; the local engine in that channel hears of it next frame.</summary>
        public static void AddRemoteUser(string channel, uint uid)
        {
            if (!users.TryGetValue(channel, out var list)) users[channel] = list = new List<uint>();
            if (list.Contains(uid)) return;
            list.Add(uid);
            var e = engine;
            if (e != null && e.joined && e.channel == channel)
                Post(e, () => { if (e.joined && e.channel == channel) e.OnUserJoined?.Invoke(uid, e.Elapsed()); });
        }

        /// <summary>How loud a user speaks (0-255); uid 0 is the local user's microphone.</summary>
        public static void SetVolume(uint uid, int volume) => volumes[uid] = volume;

        internal static IEnumerable<uint> Users(string channel) =>
            channel != null && users.TryGetValue(channel, out var list) ? list : Enumerable.Empty<uint>();
        internal static int Volume(uint uid) => volumes.TryGetValue(uid, out var v) ? v : 0;
        internal static uint NewUid() => nextUid++;

        /// <summary>Queues a callback of this engine for a later frame (not this one), dropped if the engine is destroyed first.</summary>
        internal static void Post(IRtcEngine e, Action action, float delay = 0)
        {
            if (!pump)
            {
                var go = new GameObject("AgoraCallbacks");
                Object.DontDestroyOnLoad(go);
                pump = go.AddComponent<Pump>();
            }
            queue.Add(new Item { engine = e, action = action, frame = Time.frameCount, at = Time.time + delay });
        }

        static void Tick()
        {
            foreach (var item in queue.Where(i => i.frame < Time.frameCount && i.at <= Time.time).ToList())
            {
                queue.Remove(item);
                if (item.engine.destroyed) continue;
                try { item.action(); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
            engine?.Tick();
        }
    }
}
