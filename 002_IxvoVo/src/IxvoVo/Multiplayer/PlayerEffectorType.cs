/*
 * Effector kinds: HEAD = 0, HAND_LEFT = 1, HAND_RIGHT = 2.
 */
namespace IxvoVo.Multiplayer
{
    public enum PlayerEffectorType
    {
        HEAD,
        HAND_LEFT,
        HAND_RIGHT
    }
}
