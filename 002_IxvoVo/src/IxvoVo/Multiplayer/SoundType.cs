/*
 * Internal sound formats; S16N is the only member and therefore also the default value.
 */
namespace IxvoVo.Multiplayer
{
    internal enum SoundType
    {
        S16N
    }
}
