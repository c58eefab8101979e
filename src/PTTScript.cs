/*
 * Push-to-talk control: holding the on-screen button or the space bar unmutes the voice helpers
 * and releasing it mutes them again, with two icons showing the state. Mute and Unmute set the
 * flag, swap the icons and pass the state to whichever of the Agora and broadcast voice helpers
 * exist. The script starts muted, mutes again when the app loses focus, and removes its own object
 * in single-player mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PTTScript : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public static PTTScript instance;

    public GameObject mutedIcon;
    public GameObject activeIcon;

    public bool isCurrentlyMuted = true;

    public void OnPointerDown(PointerEventData eventData)
    {
        Unmute();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Mute();
    }


    public void Mute()
    {
        // With noVoice set, neither call changes anything, so icons and flag stay as they were.
        if (AppManager.instance.noVoice)
            return;

        isCurrentlyMuted = true;

        mutedIcon.SetActive(true);
        activeIcon.SetActive(false);

        if (AgoraVoiceHelper.instance != null)
            AgoraVoiceHelper.instance.SetMuteState(true);

        if (BroadcastVoiceHelper.instance != null)
            BroadcastVoiceHelper.instance.SetMuteState(true);
    }

    public void Unmute()
    {
        if (AppManager.instance.noVoice)
            return;

        isCurrentlyMuted = false;

        mutedIcon.SetActive(false);
        activeIcon.SetActive(true);

        if (AgoraVoiceHelper.instance != null)
            AgoraVoiceHelper.instance.SetMuteState(false);

        if (BroadcastVoiceHelper.instance != null)
            BroadcastVoiceHelper.instance.SetMuteState(false);
    }


    void Awake()
    {
        if (Unity.RemoteConfig.ConfigManager.appConfig.GetBool("forceSinglePlayer") ||
            AppManager.instance.singlePlayerMode)
        {
            // Destroy takes effect at the end of the frame.
            Destroy(gameObject);
        }

        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
        mutedIcon = null;
        activeIcon = null;
    }


    // Start is called before the first frame update
    void Start()
    {
        Mute();
    }

    // Update is called once per frame
    void Update()
    {
        // Skipped while typing, so a space typed into a text field doesn't open the microphone.
        if (AppManager.isTyping)
            return;

        if (Input.GetKeyDown(KeyCode.Space))
        {
            Unmute();
        }

        if (Input.GetKeyUp(KeyCode.Space))
        {
            Mute();
        }
    }


    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            // Losing focus mutes, since a space released in another window never reaches GetKeyUp.
            Mute();
        }
    }

}
