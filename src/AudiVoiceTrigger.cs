/*
 * Trigger volume that shows the push-to-talk control while a collider is inside it, along with a
 * toast about holding Space. On exit, and once at start, it mutes the control and then hides it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudiVoiceTrigger : MonoBehaviour
{
    public static AudiVoiceTrigger instance;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        StartCoroutine(MuteAndHidePTT());
    }

    private void OnDestroy()
    {
        instance = null;
    }
    private void OnTriggerEnter(Collider other)
    {
        if (PTTScript.instance)
        {
            PTTScript.instance.gameObject.SetActive(true);
        }
        ToastManager.instance.showToast("Hold the Space bar down to broadcast your voice");
    }

    private void OnTriggerExit(Collider other)
    {
        StartCoroutine(MuteAndHidePTT());
    }

    IEnumerator MuteAndHidePTT()
    {
        if (PTTScript.instance)
        {
            PTTScript.instance.Mute();
            // Mute is called first, and the object is deactivated only after a short real-time
            // pause.
            yield return new WaitForSecondsRealtime(0.1f);
            PTTScript.instance.gameObject.SetActive(false);
            ToastManager.instance.showToast("Voice muted");
        }
        yield return new WaitForSecondsRealtime(1f);
    }
}
