/*
 * Toggles all remote voice audio on pointer release, sending the same mute or unmute to
 * AgoraVoiceHelper and BroadcastVoiceHelper when each exists, and swaps the two icons to match. In
 * single-player mode Awake destroys the whole object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Unity.RemoteConfig;

public class GlobalVoiceMuteScript : MonoBehaviour, IPointerUpHandler
{
    public GameObject mutedIcon;
    public GameObject activeIcon;

    /// <summary>
    /// Starts false, matching the active icon Start shows; the state lives only on this object.
    /// </summary>
    bool isMuted;

    private void Awake()
    {
        if (ConfigManager.appConfig.GetBool("forceSinglePlayer", false) || AppManager.instance.singlePlayerMode)
        {
            Destroy(this.gameObject);
        }
    }

    private void Start()
    {
        mutedIcon.SetActive(false);
        activeIcon.SetActive(true);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (isMuted == false)
        {
            Mute();
        }
        else
        {
            Unmute();
        }
    }

    void Mute()
    {
        isMuted = true;
        if (AgoraVoiceHelper.instance)
        {
            AgoraVoiceHelper.instance.MuteAllRemoteAudio(false);
        }

        if (BroadcastVoiceHelper.instance != null)
        {
            BroadcastVoiceHelper.instance.MuteAllRemoteAudio(false);
        }

        mutedIcon.SetActive(true);
        activeIcon.SetActive(false);
    }

    void Unmute()
    {
        isMuted = false;
        if (AgoraVoiceHelper.instance)
        {
            AgoraVoiceHelper.instance.UnmuteAllRemoteAudio(false);
        }

        if (BroadcastVoiceHelper.instance != null)
        {
            BroadcastVoiceHelper.instance.UnmuteAllRemoteAudio(false);
        }

        mutedIcon.SetActive(false);
        activeIcon.SetActive(true);
    }

}
