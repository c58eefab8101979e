/*
 * While any collider stays in this trigger, video audio track 0 plays at 0.6 and screen controls
 * may be shown. Leaving the trigger mutes that track, hides the controls and stops presenting.
 */
using UnityEngine;
using UnityEngine.Video;

public class LoungeVideoTriggerScript : MonoBehaviour
{
    public VideoPlayer myVideoPlayer;

    private void OnTriggerEnter(Collider other) {
        myVideoPlayer.SetDirectAudioVolume(0, 0.6f);
        ScreenControlsHelper.instance.ShowControlsContainerMaybe();
    }

    private void OnTriggerExit(Collider other) {
        myVideoPlayer.SetDirectAudioVolume(0, 0f);
        ScreenControlsHelper.instance.HideControlsContainer();
        ScreenControlsHelper.instance.StopBeingPresenter();
    }
}
