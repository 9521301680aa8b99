// Stand-in for the engine's UnityEngine.Video module: a VideoPlayer that keeps its settings and play state and shows nothing.
namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoAudioOutputMode { None, AudioSource }

    public class VideoPlayer : Behaviour
    {
        public VideoSource source { get; set; }
        public string url { get; set; }
        public bool playOnAwake { get; set; }
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public double time { get; set; }
        /// <summary>
        /// Always 0 here; Unity gives the loaded video's duration in seconds.
        /// </summary>
        public double length => 0;
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }
        public void Play() { isPlaying = true; isPaused = false; }
        public void Pause() { isPlaying = false; isPaused = true; }
        public void Stop() { isPlaying = isPaused = false; time = 0; }
    }
}
