/*
 * Keeps a shared YouTube screen in step across a Photon room through the custom room properties
 * isYT, videoURL, vTime and vState. SetVideoLink publishes a URL, and every client reacts in
 * OnRoomPropertiesUpdate; Start reads the current properties once so a late joiner catches up.
 * Only the master client drives playback: SyncVideoPosition posts the rounded time and play state
 * every two real-time seconds, and the play, pause and scrub controls act only for it. Other
 * clients seek when their time drifts more than a second from the posted one. The single hash
 * table is cleared before each write so earlier keys are not sent again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Unity.RemoteConfig;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using UnityEngine.Events;
using System;

public class YouTubeScreenHelper : MonoBehaviourPunCallbacks
{
    public static YouTubeScreenHelper instance;
    public YoutubePlayer myYouTubePlayerScript;
    public Slider videoSlider;
    public bool dontSetSliderVal;
    private GameObject videoSliderObj;

    ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable();
    /// <summary>
    /// Last URL handled here, used to avoid restarting the same video when properties arrive again;
    /// it is reset to empty when the screen is hidden so the same link can play again later.
    /// </summary>
    string videoURLCached = "";

    public List<GameObject> toggleTheseObj = new List<GameObject>();

    public bool isYouTube;
    private bool isShown;
    private float lastSentVideoTime;
    private bool cachedIsPlaying;
    private bool isDraggingSlider;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
        videoSlider = null;
        videoSliderObj = null;
        toggleTheseObj = null;
        myYouTubePlayerScript = null;
        hash = null;
    }

    // Start is called before the first frame update
    void Start()
    {
        videoSliderObj = videoSlider.gameObject;
        HideVideoScreens();

        if (PhotonNetwork.IsMasterClient)
        {
            // Started by name so OnMasterClientSwitched can stop it by the same name.
            StartCoroutine("SyncVideoPosition");
        }

        UpdateVideoFromProperties();

        // Volume for audio track 0 comes from the remote config key videoVolume, defaulting to 0.3
        // when the key is unset.
        myYouTubePlayerScript.videoPlayer.SetDirectAudioVolume(0, Unity.RemoteConfig.ConfigManager.appConfig.GetFloat("videoVolume", 0.3f));
    }

    public void HideVideoScreens()
    {
        myYouTubePlayerScript.Stop();
        myYouTubePlayerScript.youtubeUrl = "";

        foreach (GameObject go in toggleTheseObj)
        {
            if (go != null)
            {
                go.SetActive(false);
            }
        }

        isShown = false;
    }

    public void ShowVideoScreens()
    {
        foreach (GameObject go in toggleTheseObj)
        {
            if (go != null)
            {
                go.SetActive(true);
            }
        }

        isShown = true;
    }

    void UpdateVideoFromProperties()
    {
        // A missing isYT key means no video, so the screens are hidden and the remaining keys are
        // ignored.
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("isYT"))
        {
            isYouTube = (bool)PhotonNetwork.CurrentRoom.CustomProperties["isYT"];
        }
        else
        {
            isYouTube = false;
        }

        if (isYouTube)
        {
            ShowVideoScreens();
        }
        else
        {
            HideVideoScreens();
            return;
        }

        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("videoURL"))
        {
            string thisVideoURL = (string)PhotonNetwork.CurrentRoom.CustomProperties["videoURL"];

            // An empty URL, or the one already cached, does not restart playback, but the cache is
            // updated either way.
            if (!string.IsNullOrEmpty(thisVideoURL) && !videoURLCached.Equals(thisVideoURL))
            {
                ToastManager.instance.ShowToast("Streaming video...");
                myYouTubePlayerScript.Play(thisVideoURL);
            }

            videoURLCached = thisVideoURL;
        }

        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("vTime"))
        {
            float storedVideoTime = (float)PhotonNetwork.CurrentRoom.CustomProperties["vTime"];
            // 0.1 s is added to the stored time, and a seek happens only when the result is more
            // than 1 s from the local time: stored 12.3 becomes 12.4, a local 11.0 differs by 1.4
            // and is sought, and a local 12.0 is left alone.
            storedVideoTime += (.1f);

            if (Mathf.Abs(storedVideoTime - myYouTubePlayerScript.GARRANEXGetCurrentVideoTime()) > 1)
            {
                if (myYouTubePlayerScript.videoPlayer.isPlaying)
                {
                    myYouTubePlayerScript.Seek(storedVideoTime);

                    myYouTubePlayerScript.PlayPause();
                }
                else
                {
                    myYouTubePlayerScript.Seek(storedVideoTime);
                }
            }
        }


        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("vState"))
        {
            bool newStatePlaying = (bool)PhotonNetwork.CurrentRoom.CustomProperties["vState"];

            Debug.LogError("got vstate " + newStatePlaying);

            if (newStatePlaying)
            {
                myYouTubePlayerScript.Play();
            }
            else
            {
                myYouTubePlayerScript.Stop();
                // A paused state stops the player now and again after two real-time seconds.
                StartCoroutine (StopWithDelay());
            }
        }

    }

    IEnumerator StopWithDelay()
    {
        yield return new WaitForSecondsRealtime(2);
        myYouTubePlayerScript.Stop();
    }

    IEnumerator UpdateVTimeWithDelay()
    {
        yield return new WaitForSecondsRealtime(3f);

        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("vTime"))
        {
            float storedVideoTime = (float)PhotonNetwork.CurrentRoom.CustomProperties["vTime"];
            storedVideoTime += (.1f);

            if (Mathf.Abs(storedVideoTime - myYouTubePlayerScript.GARRANEXGetCurrentVideoTime()) > 1)
            {
                if (myYouTubePlayerScript.videoPlayer.isPlaying)
                {
                    myYouTubePlayerScript.Seek(storedVideoTime);

                    myYouTubePlayerScript.PlayPause();
                }
                else
                {
                    myYouTubePlayerScript.Seek(storedVideoTime);
                }
            }
        }
    }

    public override void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        // A change that carries no isYT, such as a vTime-only update, falls back to the room's
        // current value, so the screens keep their state.
        if (propertiesThatChanged.ContainsKey("isYT"))
        {
            isYouTube = (bool)propertiesThatChanged["isYT"];
        }
        else if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("isYT"))
        {
            isYouTube = (bool)PhotonNetwork.CurrentRoom.CustomProperties["isYT"];
        }
        else
        {
            isYouTube = false;
        }

        if (isYouTube)
        {
            ShowVideoScreens();

            if (propertiesThatChanged.ContainsKey("vTime"))
            {
                // The master client is the source of vTime, so it never seeks to its own posted
                // time here.
                if (!PhotonNetwork.IsMasterClient)
                {
                    float storedVideoTime = (float)propertiesThatChanged["vTime"];
                    storedVideoTime += (.1f);

                    if (Mathf.Abs(storedVideoTime - myYouTubePlayerScript.GARRANEXGetCurrentVideoTime()) > 1)
                    {
                        if (myYouTubePlayerScript.videoPlayer.isPlaying)
                        {
                            myYouTubePlayerScript.Seek(storedVideoTime);

                            myYouTubePlayerScript.PlayPause();
                        }
                        else
                        {
                            myYouTubePlayerScript.Seek(storedVideoTime);
                        }
                    }
                }
            }
        }
        else
        {
            HideVideoScreens();
            // Clearing the cache lets a later isYT=true with the same URL start the video again.
            videoURLCached = "";
            return;
        }

        if (propertiesThatChanged.ContainsKey("videoURL"))
        {
            string thisVideoURL = (string)propertiesThatChanged["videoURL"];

            if (!string.IsNullOrEmpty(thisVideoURL) && !videoURLCached.Equals(thisVideoURL))
            {
                ToastManager.instance.ShowToast("Streaming video...");
                // Unlike the startup path, the previous video is stopped before the new URL plays.
                myYouTubePlayerScript.Stop();
                myYouTubePlayerScript.Play(thisVideoURL);
            }

            videoURLCached = thisVideoURL;
        }

    }

    public void OnVideoStart()
    {
        if (!PhotonNetwork.IsMasterClient)
            return;
    }

    public void OnVideoEnded()
    {
        if (!PhotonNetwork.IsMasterClient)
            return;

        myYouTubePlayerScript.Stop();

        ScreenControlsHelper.instance.ShowVideoControls(true);
    }

    IEnumerator CloseVideoWithDelay()
    {
        hash.Clear();
        hash.Add("isYT", false);
        PhotonNetwork.CurrentRoom.SetCustomProperties(hash);

        yield return null;
    }

    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        // When this client becomes master it restarts the sync loop, and stopping first keeps only
        // one loop running; any other client stops the loop.
        if (newMasterClient == PhotonNetwork.LocalPlayer)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                StopCoroutine("SyncVideoPosition");
                StartCoroutine("SyncVideoPosition");
            }
        }
        else
        {
            StopCoroutine("SyncVideoPosition");
        }
    }

    IEnumerator SyncVideoPosition()
    {
        // The loop ends by itself once this client is no longer the master.
        while (PhotonNetwork.IsMasterClient)
        {
            SendVideoTimeMaybe();
            yield return new WaitForSecondsRealtime(2f);
        }
    }

    void SendVideoTimeMaybe()
    {
        // Nothing is posted while no video is active or the screens are hidden.
        if (isYouTube && isShown)
        {
            float vTime = myYouTubePlayerScript.GARRANEXGetCurrentVideoTime();
            // Rounds to tenths: 12.34 s becomes 123.4, which rounds to 123 and divides back to
            // 12.3.
            vTime = Mathf.Round(vTime * 10.0f) / 10.0f;

            hash.Clear();
            hash.Add("vTime", vTime);
            hash.Add("vState", myYouTubePlayerScript.videoPlayer.isPlaying);
            PhotonNetwork.CurrentRoom.SetCustomProperties(hash);

            lastSentVideoTime = vTime;
            cachedIsPlaying = myYouTubePlayerScript.videoPlayer.isPlaying;
        }
    }

    public void SetVideoLink(string thisURL)
    {
        hash.Clear();
        hash.Add("isYT", true);
        hash.Add("videoURL", thisURL);
        // Setting isYT and videoURL together makes every client, this one included, show the
        // screens and start the video in OnRoomPropertiesUpdate.
        PhotonNetwork.CurrentRoom.SetCustomProperties(hash);
    }

    public void PlayVideoClicked()
    {
        if (!isYouTube)
            return;

        if (!PhotonNetwork.IsMasterClient)
            return;

        // RpcTarget.All runs PlayPauseRPC on every client, including the master itself.
        photonView.RPC("PlayPauseRPC", RpcTarget.All, true);
    }

    public void PauseVideoClicked()
    {
        if (!isYouTube)
            return;

        if (!PhotonNetwork.IsMasterClient)
            return;

        photonView.RPC("PlayPauseRPC", RpcTarget.All, false);
    }

    [PunRPC]
    public void PlayPauseRPC(bool isPlay)
    {
        if (isPlay)
        {
            myYouTubePlayerScript.Play();
        }
        else
        {
            myYouTubePlayerScript.Pause();
        }
    }

    public void OnVideoSliderScrubbed()
    {
        if (!isYouTube)
            return;

        if (!PhotonNetwork.IsMasterClient)
            return;

        // The slider runs from 0 to 1 as a fraction of the duration, so 0.25 on a 200 s video
        // seeks to 50 s. A Play and Pause pair follows the seek, and playback resumes only if the
        // video was playing before.
        float thisVideoProgress = videoSlider.value;

        thisVideoProgress = Mathf.Clamp(thisVideoProgress, 0f, 1f);

        bool wasPlaying = myYouTubePlayerScript.videoPlayer.isPlaying;

        myYouTubePlayerScript.Seek(thisVideoProgress * myYouTubePlayerScript.GARRANEXGetTotalVideoDuration());
        myYouTubePlayerScript.Play();
        myYouTubePlayerScript.Pause();

        if (wasPlaying)
        {
            myYouTubePlayerScript.Play();
        }
    }

    public void OnVideoSliderBeginDrag()
    {
        // While this is set, FixedUpdate stops overwriting the slider, so it does not fight the
        // user's drag.
        isDraggingSlider = true;
    }

    public void OnVideoSliderEndDrag()
    {
        isDraggingSlider = false;
    }

    /// <summary>
    /// Only the master's slider follows the video position, and SetValueWithoutNotify moves it
    /// without raising onValueChanged.
    /// </summary>
    private void FixedUpdate()
    {
        if (!PhotonNetwork.IsMasterClient)
            return;

        if (videoSliderObj.activeInHierarchy == true && !isDraggingSlider)
        {
            videoSlider.SetValueWithoutNotify(myYouTubePlayerScript.GARRANEXGetCurentVideoFraction());
        }
    }


}
