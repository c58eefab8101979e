// Stand-in for Agora's Unity voice SDK multi-channel object (agora_gaming_rtc.AgoraChannel): joining,
// publishing to one channel at a time, muting and voice positions kept as state; callbacks on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace agora_gaming_rtc
{
    public class AgoraChannel
    {
        readonly IRtcEngine engine;
        readonly string channelId;
        bool entered;
        int joinId;
        float joinedAt;

        // kept state, for the host to read back
        public string token;
        public uint uid;
        public bool joined, published, released, allRemoteAudioMuted;
        public ChannelMediaOptions options;
        public readonly Dictionary<uint, bool> remoteAudioMuted = new Dictionary<uint, bool>();
        public readonly Dictionary<uint, (double pan, double gain)> voicePositions = new Dictionary<uint, (double, double)>();

        public Action<string, uint, int> ChannelOnJoinChannelSuccess;
        /// <summary>
        /// Only join and leave are raised here; Agora's channel object also reports remote users
        /// joining and going offline through its own callbacks, which this stub never does.
        /// </summary>
        public Action<string, RtcStats> ChannelOnLeaveChannel;

        internal AgoraChannel(IRtcEngine engine, string channelId)
        {
            this.engine = engine;
            this.channelId = channelId;
        }

        bool Dead => released || engine.destroyed;
        int Set(Action action)
        {
            if (Dead) return -1;
            action();
            return 0;
        }

        public string ChannelId() => channelId;

        public int JoinChannel(string token, string info, uint uid, ChannelMediaOptions channelMediaOptions)
        {
            if (Dead) return -1;
            if (entered) return -1;
            entered = true;
            this.token = token;
            this.uid = uid == 0 ? AgoraHost.NewUid() : uid;
            options = channelMediaOptions;
            float calledAt = Time.realtimeSinceStartup;
            int session = ++joinId;
            AgoraHost.Post(engine, () =>
            {
                if (released || session != joinId) return;
                joined = true;
                joinedAt = Time.time;
                ChannelOnJoinChannelSuccess?.Invoke(channelId, this.uid, (int)((Time.realtimeSinceStartup - calledAt) * 1000));
            });
            return 0;
        }

        public int LeaveChannel()
        {
            if (Dead) return -1;
            if (!entered) return 0;
            var stats = IRtcEngine.Stats(channelId, joined, joinedAt);
            entered = joined = published = false;
            joinId++;
            AgoraHost.Post(engine, () => { if (!released) ChannelOnLeaveChannel?.Invoke(channelId, stats); });
            return 0;
        }

        /// <summary>Sends the local voice to this channel; refused (-1) while another channel of the engine has it.</summary>
        public int Publish()
        {
            if (Dead) return -1;
            if (engine.channels.Values.Any(c => c != this && c.published)) return -1;
            published = true;
            return 0;
        }

        public int Unpublish()
        {
            if (Dead) return -1;
            if (!published) return -1;
            published = false;
            return 0;
        }

        public int MuteAllRemoteAudioStreams(bool mute) => Set(() => allRemoteAudioMuted = mute);
        public int MuteRemoteAudioStream(uint userId, bool mute) => Set(() => remoteAudioMuted[userId] = mute);
        public int SetRemoteVoicePosition(uint uid, double pan, double gain) => Set(() => voicePositions[uid] = (pan, gain));

        public int ReleaseChannel()
        {
            if (released) return 0;
            released = true;
            entered = joined = published = false;
            if (engine.channels.TryGetValue(channelId, out var c) && c == this) engine.channels.Remove(channelId);
            return 0;
        }
    }
}
