// Stand-in for Universal Media Player (UMP): no video is decoded or shown; play state is kept.
using UnityEngine;

namespace UMP
{
    public class UniversalMediaPlayer : MonoBehaviour
    {
        public string Path { get; set; }
        public float Volume { get; set; }
        public float PlayRate { get; set; } = 1;
        public long Time { get; set; }
        public long Length { get { return 0; } }
        public bool IsPlaying { get; private set; }

        public void Play() { IsPlaying = true; }
        public void Pause() { IsPlaying = false; }
        public void Stop(bool clearVideoTexture) { IsPlaying = false; }
    }
}
