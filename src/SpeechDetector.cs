using UnityEngine;
using agora_gaming_rtc;

/// <summary>
/// Tells whether the local visitor is speaking, from the microphone level that the voice engine
/// reports for the local user (uid 0). The engine stops reporting the local user while the microphone
/// is muted, so no report for two intervals means not speaking.
/// </summary>
public class SpeechDetector : MonoBehaviour
{
    public static SpeechDetector instance;

    public bool isSpeaking;
    public int speakingVolume = 20;
    public int indicationInterval = 200;

    IRtcEngine listenedEngine;
    float lastLocalReport;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        if (isSpeaking && Time.time - lastLocalReport > indicationInterval * 2 / 1000f)
        {
            isSpeaking = false;
        }
        IRtcEngine engine = IRtcEngine.QueryEngine();
        if (engine == listenedEngine)
        {
            return;
        }
        isSpeaking = false;
        listenedEngine = engine;
        if (engine != null)
        {
            engine.EnableAudioVolumeIndication(indicationInterval, 3, true);
            engine.OnVolumeIndication += OnVolumeIndication;
        }
    }

    void OnVolumeIndication(AudioVolumeInfo[] speakers, int speakerNumber, int totalVolume)
    {
        foreach (AudioVolumeInfo speaker in speakers)
        {
            if (speaker.uid == 0)
            {
                isSpeaking = speaker.volume >= speakingVolume;
                lastLocalReport = Time.time;
            }
        }
    }
}
