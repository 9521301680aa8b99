/*
 * Audio states with ordinals from NORMAL = 0 to PULLCARE = 4, so NORMAL is the default value.
 */
namespace IxvoVo.Multiplayer
{
    public enum AudioStateType
    {
        NORMAL,
        MUTED,
        VOICEOFGOD,
        PULLFOCUS,
        PULLCARE
    }
}
