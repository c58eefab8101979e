/*
 * Uses an Agora RTC engine to check whether any audio recording device exists. The engine is
 * created in Start or recreated on demand. A successful CheckMic releases the device manager and
 * destroys the engine; a failed one shows a toast and keeps the engine for the next attempt. Quit
 * and destroy release both.
 */
using UnityEngine;
using UnityEngine.Android;
using agora_gaming_rtc;


public class MicCheckHelper : MonoBehaviour
{
    public static MicCheckHelper instance;
    IRtcEngine mRtcEngine;
    IAudioRecordingDeviceManager audioRecDeviceManager;
    private void Awake() {
        instance = this;
    }

    void Start()
    {
        RtcEngineConfig config = new RtcEngineConfig("YOUR_AGORA_APP_ID", AREA_CODE.AREA_CODE_NA);
        mRtcEngine = IRtcEngine.GetEngine(config);
    }

    public bool CheckMic() {
        if (IsMicConnected()) {
            
            // clean up mic check engine
            if (audioRecDeviceManager != null) {
                audioRecDeviceManager.ReleaseAAudioRecordingDeviceManager();
            }

            if (mRtcEngine != null) {
                IRtcEngine.Destroy();
                mRtcEngine = null;
            }

            return true;
        }
        else {
           ToastManager.instance.showToast("Please connect a microphone and try again");
        }
        return false;
    }

    bool IsMicConnected() {
        // The engine is null after a successful check, so calling Start again recreates it for
        // each later check.
        if (mRtcEngine == null) {
            Start();
        }
        audioRecDeviceManager = mRtcEngine.GetAudioRecordingDeviceManager();
        audioRecDeviceManager.CreateAAudioRecordingDeviceManager();
        // The device manager is created per call and released on both branches before returning,
        // so only the count result leaves this method.
        if(audioRecDeviceManager.GetAudioRecordingDeviceCount() > 0)
        {
            audioRecDeviceManager.ReleaseAAudioRecordingDeviceManager();
            return true;
        }
        else
        {
            audioRecDeviceManager.ReleaseAAudioRecordingDeviceManager();
            return false;
        }
    }

    void GetMicPermission() {
        if (!Permission.HasUserAuthorizedPermission(Permission.Microphone))
        {
            Permission.RequestUserPermission(Permission.Microphone);
        }
    }

    void OnApplicationQuit() {
        if (audioRecDeviceManager != null) {
            audioRecDeviceManager.ReleaseAAudioRecordingDeviceManager();
        }

        if (mRtcEngine != null) {
            IRtcEngine.Destroy();
        }
    }

    private void OnDestroy() {
        if (audioRecDeviceManager != null) {
            audioRecDeviceManager.ReleaseAAudioRecordingDeviceManager();
        }

        if (mRtcEngine != null) {
            IRtcEngine.Destroy();
        }
        instance = null;
    }
}
