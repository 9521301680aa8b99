/*
 * Static entry point that hands out loggers from a replaceable factory, backed by NLog until
 * Factory is set.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.logging
{
    class LoggerFactory
    {
        private static ILoggerFactory factory = new NLogLoggerFactory();

        public static ILoggerFactory Factory
        {
            get { return factory; }
            // Loggers created before a swap keep their original type.
            set { factory = value; }
        }

        public static ILogger GetLogger(Type type)
        {
            return factory.CreateLogger(type.FullName);
        }

        public static ILogger GetLogger(string name)
        {
            return factory.CreateLogger(name);
        }
    }
}
