/*
 * Playback states; Paused is ordinal 0, so a default value reads as Paused, not Stopped.
 */
namespace IxvoVo
{
    public enum VideoPlaybackState
    {
        Paused,
        Running,
        Stopped
    }
}
