/*
 * Bundles four playback flags into a value type: repeat, ping-pong, reverse and annotation
 * display. DEFAULT enables only annotations. Being a struct, each copy carries its own flags.
 */
namespace IxvoVo
{
    /// <summary>
    /// Playback options.
    /// </summary>
    public struct PlayOptions
    {
        public bool REPEAT;
        public bool PING_PONG;
        public bool REVERSE;
        public bool SHOW_ANNOTATIONS;

        public PlayOptions(bool repeat, bool pingpong, bool reverse, bool show_annotations)
        {
            REPEAT = repeat;
            PING_PONG = pingpong;
            REVERSE = reverse;
            SHOW_ANNOTATIONS = show_annotations;
        }

        public static PlayOptions DEFAULT = new PlayOptions(false, false, false, true);
    }
}
