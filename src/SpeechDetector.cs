using UnityEngine;
using agora_gaming_rtc;

/// <summary>
/// Tells whether the local visitor is speaking, from the microphone level that the voice engine
/// reports for the local user (uid 0).
/// </summary>
public class SpeechDetector : MonoBehaviour
{
    public static SpeechDetector instance;

    public bool isSpeaking;
    public int speakingVolume = 20;
    public int indicationInterval = 200;

    IRtcEngine listenedEngine;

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
            }
        }
    }
}
