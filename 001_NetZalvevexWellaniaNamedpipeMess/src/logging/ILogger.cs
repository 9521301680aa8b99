/*
 * A logging contract with four levels, each offering an enabled check plus plain-message and
 * message-with-exception overloads.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.logging
{
    using System;

    /// <summary>
    /// ILogger -- Logging interface used by the messaging library
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Checking a level flag first lets a caller skip building a message that would not be
        /// logged.
        /// </summary>
        bool IsInfoEnabled { get; }
        void Info(string message);
        void Info(string message, Exception e);
        bool IsWarnEnabled { get; }
        void Warn(string message);
        void Warn(string message, Exception e);
        bool IsErrorEnabled { get; }
        void Error(string message);
        void Error(string message, Exception e);
        bool IsDebugEnabled { get; }
        void Debug(string message);
        void Debug(string message, Exception e);
    }
}
