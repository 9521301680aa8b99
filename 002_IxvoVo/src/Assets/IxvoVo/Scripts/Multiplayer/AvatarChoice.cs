namespace Assets.IxvoVo.Scripts.Multiplayer
{
    /// <summary>
    /// None is value 0, so a zeroed or unassigned field reads as no choice.
    /// </summary>
    public enum AvatarChoice
    {
        /** Means no avatar is registered, or the signal is the absence of an existing choice. */
        None,
        Simple,
        Skeleton,
    }
}
