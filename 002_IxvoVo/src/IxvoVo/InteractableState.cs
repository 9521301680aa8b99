namespace IxvoVo
{
    /// <summary>
    /// State indices handed to InteractiveObjectBehavior.setState.
    /// </summary>
    public static class InteractableState
    {
        public const int Default = 0;
        public const int Open = 1;
    }
}
