// Stand-in for the AudioStream plug-in: it keeps the url and the play state of a network audio stream; no sound comes out.
using UnityEngine;

namespace AudioStream
{
    public class AudioStreamBase : MonoBehaviour
    {
        public string url;
        public float volume = 1f;
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public void Play() { isPlaying = !string.IsNullOrEmpty(url); isPaused = false; }
        public void Pause(bool pause) { if (isPlaying) isPaused = pause; }
        public void Stop() { isPlaying = false; isPaused = false; }
    }

    public class AudioStream : AudioStreamBase
    {
        /// <summary>Decode with the plug-in's older decoder.</summary>
        public bool use_legacy;
    }
    public class AudioStreamDownload : AudioStreamBase { }
}
