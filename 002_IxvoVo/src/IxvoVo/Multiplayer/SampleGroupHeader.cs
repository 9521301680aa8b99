/*
 * Internal struct pairing a long flurryIdentifier with a long remoteTime; assigning it copies both
 * values.
 */
namespace IxvoVo.Multiplayer
{
    internal struct SampleGroupHeader
    {
        public long flurryIdentifier;
        public long remoteTime;
    }
}
