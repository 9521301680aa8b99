namespace net.zalvevex.wellania.namedpipe.messaging.logging
{
    /// <summary>
    /// ILoggerFactory -- Creates named loggers
    /// </summary>
    public interface ILoggerFactory
    {
        /// <summary>
        /// Loggers are named, one per type.
        /// </summary>
        ILogger CreateLogger(string name);
    }
}
