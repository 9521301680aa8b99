/*
 * Adapter that forwards each logging call to an NLog logger of the same name, so output and
 * enabled levels follow the NLog configuration.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.logging
{
    class NLogLogger : ILogger
    {
        /// <summary>
        /// Fetched once in the constructor and used for every call.
        /// </summary>
        private NLog.Logger logger;

        public NLogLogger(string name)
        {
            this.logger = NLog.LogManager.GetLogger(name);
        }

        // Info
        public bool IsInfoEnabled
        {
            // Unlike the console logger, these flags come from the NLog configuration, so Debug
            // can be reported as enabled.
            get { return logger.IsInfoEnabled; }
        }

        public void Info(string message)
        {
            logger.Info(message);
        }
        public void Info(string message, Exception e)
        {
            // The exception goes to NLog together with the message; how it is rendered depends on
            // NLog.
            logger.Info(message, e);
        }

        // Warn
        public bool IsWarnEnabled
        {
            get { return logger.IsWarnEnabled; }
        }

        public void Warn(string message)
        {
            logger.Warn(message);
        }
        public void Warn(string message, Exception e)
        {
            logger.Warn(message, e);
        }

        // Error
        public bool IsErrorEnabled
        {
            get { return logger.IsErrorEnabled; }
        }

        public void Error(string message)
        {
            logger.Error(message);
        }
        public void Error(string message, Exception e)
        {
            logger.Error(message, e);
        }

        // Debug
        public bool IsDebugEnabled
        {
            get { return logger.IsDebugEnabled; }
        }

        public void Debug(string message)
        {
            logger.Debug(message);
        }
        public void Debug(string message, Exception e)
        {
            logger.Debug(message, e);
        }

    }
}
