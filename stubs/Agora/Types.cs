// Stand-in for the enums and structs of Agora's Unity voice SDK (agora_gaming_rtc).
namespace agora_gaming_rtc
{
    public enum AREA_CODE { AREA_CODE_NA }
    public enum CHANNEL_PROFILE { CHANNEL_PROFILE_COMMUNICATION, CHANNEL_PROFILE_LIVE_BROADCASTING }
    /// <summary>
    /// Members here count from 0; in Agora's SDK the broadcaster role is 1 and the audience 2, and
    /// connection states also start at 1.
    /// </summary>
    public enum CLIENT_ROLE_TYPE { CLIENT_ROLE_BROADCASTER, CLIENT_ROLE_AUDIENCE }
    public enum AUDIO_PROFILE_TYPE { AUDIO_PROFILE_SPEECH_STANDARD }
    public enum AUDIO_SCENARIO_TYPE { AUDIO_SCENARIO_CHATROOM_ENTERTAINMENT }
    public enum LOG_FILTER { OFF, INFO, ERROR }
    public enum AUDIO_ROUTE { }
    public enum USER_OFFLINE_REASON { }

    public enum CONNECTION_STATE_TYPE
    {
        CONNECTION_STATE_DISCONNECTED, CONNECTION_STATE_CONNECTING, CONNECTION_STATE_CONNECTED,
        CONNECTION_STATE_RECONNECTING, CONNECTION_STATE_FAILED
    }

    public enum CONNECTION_CHANGED_REASON_TYPE
    {
        CONNECTION_CHANGED_CONNECTING, CONNECTION_CHANGED_JOIN_SUCCESS, CONNECTION_CHANGED_INTERRUPTED,
        CONNECTION_CHANGED_JOIN_FAILED, CONNECTION_CHANGED_LEAVE_CHANNEL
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
