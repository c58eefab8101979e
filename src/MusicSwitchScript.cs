/*
 * Pointer-up toggles background music through GARRANEXSoundManager when it exists, and swaps the
 * muted/active icons. At Start, startSilent only sets the icons and isMuted through
 * SetStateSilent, without calling the sound manager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class MusicSwitchScript : MonoBehaviour, IPointerUpHandler
{
    public static MusicSwitchScript instance;

    public GameObject mutedIcon, activeIcon;
    public bool startSilent = true;

    [HideInInspector]
    public bool isMuted = false;

    private void Awake() {
        instance = this;
    }

    private void OnDestroy() {
        instance = null;

        mutedIcon = null;
        activeIcon = null;
    }

    private void Start() {
        // Start silent
        if (startSilent) {
            SetStateSilent(false);
        } else {
            SetStateSilent(true);
        }
    }

    public void OnPointerUp(PointerEventData eventData) {
        // Mute and Unmute already set isMuted; the assignments here repeat it.
        if (!isMuted) {
            Mute();
            isMuted = true;
        } else {
            Unmute();
            isMuted = false;
        }
    }

    void Mute() {
        isMuted = true;
        if (GARRANEXSoundManager.instance) {
            GARRANEXSoundManager.instance.SetMusicOn(false);
        }
        mutedIcon.SetActive(true);
        activeIcon.SetActive(false);
    }

    void Unmute() {
        isMuted = false;
        if (GARRANEXSoundManager.instance) {
            GARRANEXSoundManager.instance.SetMusicOn(true);
        }
        mutedIcon.SetActive(false);
        activeIcon.SetActive(true);
    }

    /// <summary>
    /// state true shows the active icon and clears isMuted. Start passes !startSilent, so
    /// startSilent = true shows the muted icon and makes the next tap call Unmute.
    /// </summary>
    public void SetStateSilent(bool state) {
        isMuted = !state;
        mutedIcon.SetActive(!state);
		activeIcon.SetActive(state);
    }
}
