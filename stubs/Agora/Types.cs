// Stand-in for the enums and structs of Agora's Unity voice SDK (agora_gaming_rtc).
namespace agora_gaming_rtc
{
    public enum AREA_CODE { AREA_CODE_NA = 2 }
    public enum CHANNEL_PROFILE { CHANNEL_PROFILE_COMMUNICATION = 0, CHANNEL_PROFILE_LIVE_BROADCASTING = 1 }
    public enum CLIENT_ROLE_TYPE { CLIENT_ROLE_BROADCASTER = 1, CLIENT_ROLE_AUDIENCE = 2 }
    public enum AUDIO_PROFILE_TYPE { AUDIO_PROFILE_DEFAULT = 0, AUDIO_PROFILE_SPEECH_STANDARD = 1 }
    public enum AUDIO_SCENARIO_TYPE { AUDIO_SCENARIO_DEFAULT = 0, AUDIO_SCENARIO_CHATROOM_ENTERTAINMENT = 1 }
    public enum LOG_FILTER { OFF = 0, INFO = 0x000f, ERROR = 0x000c }
    public enum AUDIO_ROUTE { }
    public enum USER_OFFLINE_REASON { USER_OFFLINE_QUIT = 0, USER_OFFLINE_DROPPED = 1 }

    public enum CONNECTION_STATE_TYPE
    {
        CONNECTION_STATE_DISCONNECTED = 1, CONNECTION_STATE_CONNECTING = 2, CONNECTION_STATE_CONNECTED = 3,
        CONNECTION_STATE_RECONNECTING = 4, CONNECTION_STATE_FAILED = 5
    }

    public enum CONNECTION_CHANGED_REASON_TYPE
    {
        CONNECTION_CHANGED_CONNECTING = 0, CONNECTION_CHANGED_JOIN_SUCCESS = 1, CONNECTION_CHANGED_INTERRUPTED = 2,
        CONNECTION_CHANGED_JOIN_FAILED = 4, CONNECTION_CHANGED_LEAVE_CHANNEL = 5
    }

    public struct RtcEngineConfig
    {
        public string appId;
        public AREA_CODE areaCode;
        public RtcEngineConfig(string appId, AREA_CODE areaCode) { this.appId = appId; this.areaCode = areaCode; }
    }

    public struct ChannelMediaOptions
    {
        public bool autoSubscribeAudio, autoSubscribeVideo;
        public ChannelMediaOptions(bool autoSubscribeAudio, bool autoSubscribeVideo)
        {
            this.autoSubscribeAudio = autoSubscribeAudio;
            this.autoSubscribeVideo = autoSubscribeVideo;
        }
    }

    public struct AudioVolumeInfo
    {
        public uint uid, volume;
    }

    public struct RtcStats
    {
        public uint duration, txBytes, rxBytes, userCount;
        public ushort txKBitRate, rxKBitRate, txAudioKBitRate, rxAudioKBitRate;
    }
}
