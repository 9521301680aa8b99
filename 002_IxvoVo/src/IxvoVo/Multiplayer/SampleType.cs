/*
 * Sample kinds, with UNDEFINED at 0 so an unset value reads as UNDEFINED, through DRAGGED_ENTITY =
 * 9.
 */
namespace IxvoVo.Multiplayer
{
    public enum SampleType
    {
        UNDEFINED,
        PLAYER_EFFECTOR,
        SKELETON_BONE,
        FACE_EXPRESSION,
        ENTITY,
        REAL_SPACE_CENTRE,
        STAGE,
        VOICE,
        SKELETON,
        DRAGGED_ENTITY
    }
}
