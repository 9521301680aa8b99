// Stand-in for the AVPro Video player (RenderHeads.Media.AVProVideo) and its YouTube live-stream helper, and
// for Standard Assets' FollowTarget: no video is decoded or shown, so no media event is raised.
using System;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None }

    public class MediaPlayerEvent
    {
        public enum EventType { FirstFrameReady }

        public void AddListener(Action<MediaPlayer, EventType, ErrorCode> call) { }
    }

    public class MediaPlayer : MonoBehaviour
    {
        public MediaPlayerEvent Events { get; } = new MediaPlayerEvent();
        public void Stop() { }
    }

    public class YoutubeLiveStreamSystemAVPRO : MonoBehaviour
    {
        public MediaPlayer mplayer;
        public void PlayYoutubeVideo(string url) { }
    }
}

namespace UnityStandardAssets.Utility
{
    public class FollowTarget : MonoBehaviour
    {
        public Transform target;
    }
}
