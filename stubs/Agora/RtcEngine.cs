// Stand-in for Agora's Unity voice SDK (agora_gaming_rtc): the engine, its audio effect and recording
// device managers. It keeps what the code sets as state and raises the callbacks the service would,
// on the frame loop from the next frame on; it plays and records nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using State = agora_gaming_rtc.CONNECTION_STATE_TYPE;
using Reason = agora_gaming_rtc.CONNECTION_CHANGED_REASON_TYPE;

namespace agora_gaming_rtc
{
    public class IRtcEngine
    {
        internal bool destroyed;
        int joinId;
        float joinCalledAt, joinedAt, nextStats, nextVolume;
        IAudioEffectManager effects;
        IAudioRecordingDeviceManager devices;

        // kept state, for the host to read back
        public string appId, channel, token;
        public uint uid;
        public bool joined, localAudioMuted, localAudioEnabled = true, allRemoteAudioMuted, multiChannelWant, soundPositionIndication, voiceOnlyMode;
        public CLIENT_ROLE_TYPE role = CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE;
        public CHANNEL_PROFILE channelProfile;
        public AUDIO_PROFILE_TYPE audioProfile;
        public AUDIO_SCENARIO_TYPE audioScenario;
        public LOG_FILTER logFilter;
        public int volumeIndicationInterval;
        public readonly Dictionary<uint, bool> remoteAudioMuted = new Dictionary<uint, bool>();
        public readonly Dictionary<uint, (double pan, double gain)> voicePositions = new Dictionary<uint, (double, double)>();
        public readonly Dictionary<string, AgoraChannel> channels = new Dictionary<string, AgoraChannel>();

        public Action<string, uint, int> OnJoinChannelSuccess;
        public Action<RtcStats> OnLeaveChannel, OnRtcStats;
        public Action<uint, int> OnUserJoined;
        public Action<uint, USER_OFFLINE_REASON> OnUserOffline;
        public Action<AudioVolumeInfo[], int, int> OnVolumeIndication;
        public Action<uint, bool> OnUserMutedAudio;
        public Action<int, string> OnWarning, OnError;
        public Action<AUDIO_ROUTE> OnAudioRouteChanged;
        public Action OnRequestToken, OnConnectionInterrupted, OnConnectionLost;
        public Action<State, Reason> OnConnectionStateChanged;
        public Action<CLIENT_ROLE_TYPE, CLIENT_ROLE_TYPE> OnClientRoleChanged;

        /// <summary>The one engine of the process: made on first call, the same one until Destroy.</summary>
        public static IRtcEngine GetEngine(string appId) => AgoraHost.engine ??= new IRtcEngine { appId = appId };
        public static IRtcEngine GetEngine(RtcEngineConfig config) => GetEngine(config.appId);
        public static IRtcEngine QueryEngine() => AgoraHost.engine;

        public static void Destroy()
        {
            var e = AgoraHost.engine;
            if (e == null) return;
            e.destroyed = true;
            AgoraHost.engine = null;
        }

        /// <summary>
        /// Fixed text here; the SDK returns its own version string.
        /// </summary>
        public static string GetSdkVersion() => "stand-in";
        /// <summary>
        /// Only the code number here; the SDK returns a readable description of the error.
        /// </summary>
        public static string GetErrorDescription(int code) => "error " + code;

        /// <summary>
        /// Every refusal in this stub is -1; the SDK returns a negative code naming the cause, such
        /// as -2 for an invalid argument or -7 when not initialized.
        /// </summary>
        internal int Set(Action action)
        {
            if (destroyed) return -1;
            action();
            return 0;
        }

        public int SetMultiChannelWant(bool multiChannelWant) => Set(() => this.multiChannelWant = multiChannelWant);
        public int EnableSoundPositionIndication(bool enabled) => Set(() => soundPositionIndication = enabled);
        public int SetAudioProfile(AUDIO_PROFILE_TYPE audioProfile, AUDIO_SCENARIO_TYPE scenario) =>
            Set(() => { this.audioProfile = audioProfile; audioScenario = scenario; });
        public int SetLogFilter(LOG_FILTER filter) => Set(() => logFilter = filter);
        public int SetChannelProfile(CHANNEL_PROFILE profile) => Set(() => channelProfile = profile);
        public int MuteLocalAudioStream(bool mute) => Set(() => localAudioMuted = mute);
        public int EnableLocalAudio(bool enabled) => Set(() => localAudioEnabled = enabled);
        public int MuteAllRemoteAudioStreams(bool mute) => Set(() => allRemoteAudioMuted = mute);
        public int MuteRemoteAudioStream(uint uid, bool mute) => Set(() => remoteAudioMuted[uid] = mute);
        /// <summary>
        /// Always 0 in this stub, which mixes no music; the SDK returns the length of the audio
        /// mixing file in milliseconds.
        /// </summary>
        public int GetAudioMixingDuration() => 0;
        /// <summary>
        /// Always 0 here; the SDK returns the playback position of the audio mixing file in
        /// milliseconds.
        /// </summary>
        public int GetAudioMixingCurrentPosition() => 0;
        public IAudioEffectManager GetAudioEffectManager() => effects ??= new IAudioEffectManager(this);
        public IAudioRecordingDeviceManager GetAudioRecordingDeviceManager() => devices ??= new IAudioRecordingDeviceManager();

        /// <summary>Volume indications (local and remote) every interval ms while in a channel; 0 or less turns them off.</summary>
        public int EnableAudioVolumeIndication(int interval, int smooth, bool report_vad = false) =>
            Set(() => { volumeIndicationInterval = interval; nextVolume = 0; });

        public int SetClientRole(CLIENT_ROLE_TYPE role)
        {
            var old = this.role;
            int r = Set(() => this.role = role);
            if (r == 0 && joined && old != role) AgoraHost.Post(this, () => OnClientRoleChanged?.Invoke(old, role));
            return r;
        }

        public int JoinChannel(string channelName, string info, uint uid) => Join(null, channelName, uid);
        public int JoinChannelByKey(string channelKey, string channelName, string info, uint uid) => Join(channelKey, channelName, uid);

        int Join(string key, string name, uint id)
        {
            if (destroyed) return -1;
            if (string.IsNullOrEmpty(name)) return -1;
            if (channel != null) return -1;
            channel = name;
            token = key;
            uid = id == 0 ? AgoraHost.NewUid() : id;
            joinCalledAt = Time.realtimeSinceStartup;
            int session = ++joinId;
            AgoraHost.Post(this, () => OnConnectionStateChanged?.Invoke(State.CONNECTION_STATE_CONNECTING, Reason.CONNECTION_CHANGED_CONNECTING));
            AgoraHost.Post(this, () =>
            {
                // Joining always succeeds here, whatever the token or app id; the SDK checks them
                // with its servers and can fail the join.
                if (session != joinId) return;
                joined = true;
                joinedAt = Time.time;
                nextStats = Time.time + 2;
                OnConnectionStateChanged?.Invoke(State.CONNECTION_STATE_CONNECTED, Reason.CONNECTION_CHANGED_JOIN_SUCCESS);
                OnJoinChannelSuccess?.Invoke(name, uid, Elapsed());
                if (channelProfile == CHANNEL_PROFILE.CHANNEL_PROFILE_LIVE_BROADCASTING && role == CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER)
                    OnClientRoleChanged?.Invoke(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE, role);
                foreach (var u in AgoraHost.Users(name).ToList()) OnUserJoined?.Invoke(u, Elapsed());
            });
            return 0;
        }

        internal int Elapsed() => (int)((Time.realtimeSinceStartup - joinCalledAt) * 1000);

        public int LeaveChannel()
        {
            if (destroyed) return -1;
            if (channel == null) return 0;
            var stats = Stats(channel, joined, joinedAt);
            channel = null;
            joined = false;
            joinId++;
            AgoraHost.Post(this, () =>
            {
                OnConnectionStateChanged?.Invoke(State.CONNECTION_STATE_DISCONNECTED, Reason.CONNECTION_CHANGED_LEAVE_CHANNEL);
                OnLeaveChannel?.Invoke(stats);
            });
            return 0;
        }

        public AgoraChannel CreateChannel(string channelId)
        {
            var c = new AgoraChannel(this, channelId);
            if (!destroyed) channels[channelId] = c;
            return c;
        }

        /// <summary>
        /// Only duration and user count are filled; the SDK's RtcStats also carries sent and
        /// received bytes and bitrates, which stay 0 here.
        /// </summary>
        internal static RtcStats Stats(string channel, bool joined, float joinedAt) => new RtcStats
        {
            duration = joined ? (uint)Math.Round(Time.time - joinedAt) : 0,
            userCount = (uint)AgoraHost.Users(channel).Count() + 1,
        };

        static bool Heard(bool allMuted, Dictionary<uint, bool> muted, uint uid) => !allMuted && !(muted.TryGetValue(uid, out var m) && m);

        /// <summary>Called each frame by the host's pump: statistics every 2 s and volume indications while in a channel.</summary>
        internal void Tick()
        {
            var inChannels = channels.Values.Where(c => c.joined).ToList();
            if (joined && Time.time >= nextStats - 0.001f)
            {
                nextStats = Time.time + 2;
                OnRtcStats?.Invoke(Stats(channel, joined, joinedAt));
            }
            if (volumeIndicationInterval <= 0 || !joined && inChannels.Count == 0 || Time.time < nextVolume - 0.001f) return;
            nextVolume = Time.time + volumeIndicationInterval / 1000f;
            if (!localAudioMuted)
            {
                int v = localAudioEnabled ? AgoraHost.Volume(0) : 0;
                // The smooth and report_vad arguments are not used here; the SDK smooths the
                // levels and, with report_vad, marks voice activity for the local user.
                OnVolumeIndication?.Invoke(new[] { new AudioVolumeInfo { uid = 0, volume = (uint)v } }, 1, v);
            }
            var heard = new HashSet<uint>();
            if (joined) heard.UnionWith(AgoraHost.Users(channel).Where(u => Heard(allRemoteAudioMuted, remoteAudioMuted, u)));
            foreach (var c in inChannels.Where(c => c.options.autoSubscribeAudio))
                heard.UnionWith(AgoraHost.Users(c.ChannelId()).Where(u => Heard(c.allRemoteAudioMuted, c.remoteAudioMuted, u)));
            var speakers = heard.Where(u => AgoraHost.Volume(u) > 0).OrderByDescending(AgoraHost.Volume).Take(3)
                .Select(u => new AudioVolumeInfo { uid = u, volume = (uint)AgoraHost.Volume(u) }).ToArray();
            OnVolumeIndication?.Invoke(speakers, speakers.Length, Math.Min(255, heard.Sum(AgoraHost.Volume)));
        }
    }

    public class IAudioEffectManager
    {
        readonly IRtcEngine engine;
        internal IAudioEffectManager(IRtcEngine engine) { this.engine = engine; }
        public int SetVoiceOnlyMode(bool enable) => engine.Set(() => engine.voiceOnlyMode = enable);
        public int SetRemoteVoicePosition(uint uid, double pan, double gain) => engine.Set(() => engine.voicePositions[uid] = (pan, gain));
    }

    /// <summary>Counts the recording devices the host says there are (AgoraHost.recordingDevices).</summary>
    public class IAudioRecordingDeviceManager
    {
        bool created;
        public bool CreateAAudioRecordingDeviceManager() => created = true;
        public int GetAudioRecordingDeviceCount() => created ? AgoraHost.recordingDevices : 0;
        public int ReleaseAAudioRecordingDeviceManager()
        {
            created = false;
            return 0;
        }
    }
}
