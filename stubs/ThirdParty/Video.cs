// Stand-in for Unity's video module (UnityEngine.Video): the player keeps its URL, play state, time and
// track volumes; time runs with game time while it plays. No video is decoded or shown.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        readonly Dictionary<ushort, float> volumes = new Dictionary<ushort, float>();
        double startTime;
        float playedSince;
        public string url;
        public bool isPlaying { get; private set; }

        public double time
        {
            get => isPlaying ? startTime + (Time.time - playedSince) : startTime;
            set { startTime = value; playedSince = Time.time; }
        }

        public void Play()
        {
            if (isPlaying) return;
            playedSince = Time.time;
            isPlaying = true;
        }

        public void Pause()
        {
            startTime = time;
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            startTime = 0;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume) => volumes[trackIndex] = volume;
        public float GetDirectAudioVolume(ushort trackIndex) => volumes.TryGetValue(trackIndex, out var v) ? v : 1;
    }
}
