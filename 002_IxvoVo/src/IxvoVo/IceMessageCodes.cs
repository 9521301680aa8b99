namespace IxvoVo
{
    /// <summary>
    /// Lifecycle codes ("M") of an environment probe message.
    /// </summary>
    public enum IceMessageCodes
    {
        IceMessageCreate,
        IceMessageDestroy
    }
}
