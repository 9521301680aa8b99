/*
 * Player roles with ordinals from SPECTATOR = 0 to USER_HEAD_ONLY = 5.
 */
namespace IxvoVo.Multiplayer
{
    public enum PlayerType
    {
        SPECTATOR,
        USER_ACTOR,
        PRESENTER_ACTOR,
        COMPOSITE_MACHINE,
        USER_WITH_HANDS,
        USER_HEAD_ONLY
    }
}
