/*
 * Plays a networked confetti burst. DropConfetti, optionally limited to admins, sends an RPC to
 * every client. Each client shows both confetti objects, plays the sound unless music is muted,
 * and hides them again after seven real-time seconds. showingConfetti ignores repeats while a
 * burst runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class ConfettiManager : MonoBehaviourPunCallbacks
{
    public GameObject confetti1;
    public GameObject confetti2;

    public AudioSource confettiAudioSource;
    bool showingConfetti;

    void Awake()
    {
        confetti1.SetActive(false);
        confetti2.SetActive(false);
    }

    public void DropConfetti()
    {
        if (ScreenControlsHelper.instance.onlyAdmin && !Managers.FirebaseManager.instance.userInfoManager.isUserAdmin()) return;

        if (showingConfetti) return;
        photonView.RPC("DropConfettiRPC", RpcTarget.All);
    }

    [PunRPC]
    public void DropConfettiRPC()
    {
        if (showingConfetti) return;
        showingConfetti = true;
        confetti1.SetActive(true);
        confetti2.SetActive(true);
        if (MusicSwitchScript.instance && !MusicSwitchScript.instance.isMuted) confettiAudioSource.Play();
        StartCoroutine(StopConfettiDelay());
    }

    IEnumerator StopConfettiDelay()
    {
        yield return new WaitForSecondsRealtime(7);
        confetti1.SetActive(false);
        confetti2.SetActive(false);
        showingConfetti = false;
    }
}
