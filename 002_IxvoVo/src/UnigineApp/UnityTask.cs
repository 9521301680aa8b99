namespace UnigineApp
{
    /// <summary>
    /// Work that a command handler queues through SceneManager.ScheduleTask; it runs on the main
    /// thread.
    /// </summary>
    public interface UnityTask
    {
        void Execute();
    }
}
