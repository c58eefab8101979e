// Stand-in for the YouTube player asset (YoutubePlayer, global namespace), with the project's GARRANEX...
// additions: it keeps the URL and plays it on its VideoPlayer (state and time only), raises OnVideoStarted
// the frame after a video is started and OnVideoFinished when its time reaches the video's length.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

public class YoutubePlayer : MonoBehaviour
{
    /// <summary>Set by the host: how long each URL's video lasts, in seconds; any other lasts defaultDuration.</summary>
    public static readonly Dictionary<string, float> durations = new Dictionary<string, float>();
    const float defaultDuration = 300;

    public string youtubeUrl;
    public VideoPlayer videoPlayer;
    public UnityEvent OnVideoStarted = new UnityEvent();
    public UnityEvent OnVideoFinished = new UnityEvent();
    bool starting;

    static YoutubePlayer()
    {
        Engine.resetting += durations.Clear;
    }

    void Awake()
    {
        if (videoPlayer == null) videoPlayer = GetComponent<VideoPlayer>() ?? gameObject.AddComponent<VideoPlayer>();
    }

    void Update()
    {
        if (starting)
        {
            starting = false;
            OnVideoStarted.Invoke();
        }
        float length = GARRANEXGetTotalVideoDuration();
        if (videoPlayer.isPlaying && videoPlayer.time >= length)
        {
            videoPlayer.Pause();
            videoPlayer.time = length;
            OnVideoFinished.Invoke();
        }
    }

    public void Play(string url)
    {
        youtubeUrl = url;
        if (string.IsNullOrEmpty(url)) return;
        videoPlayer.url = url;
        videoPlayer.Stop();
        videoPlayer.Play();
        starting = true;
    }

    /// <summary>Resumes the video loaded, or starts the one youtubeUrl names.</summary>
    public void Play()
    {
        if (string.IsNullOrEmpty(youtubeUrl)) return;
        if (videoPlayer.url != youtubeUrl) Play(youtubeUrl);
        else videoPlayer.Play();
    }

    public void Pause() => videoPlayer.Pause();

    public void PlayPause()
    {
        if (videoPlayer.isPlaying) Pause();
        else Play();
    }

    public void Stop()
    {
        videoPlayer.Stop();
        starting = false;
    }

    public void Seek(float time) => videoPlayer.time = Mathf.Clamp(time, 0, GARRANEXGetTotalVideoDuration());

    public float GARRANEXGetCurrentVideoTime() => (float)videoPlayer.time;

    public float GARRANEXGetTotalVideoDuration() =>
        string.IsNullOrEmpty(youtubeUrl) ? 0 : durations.TryGetValue(youtubeUrl, out var d) ? d : defaultDuration;

    public float GARRANEXGetCurentVideoFraction()
    {
        float length = GARRANEXGetTotalVideoDuration();
        return length > 0 ? Mathf.Clamp(GARRANEXGetCurrentVideoTime() / length, 0, 1) : 0;
    }
}
