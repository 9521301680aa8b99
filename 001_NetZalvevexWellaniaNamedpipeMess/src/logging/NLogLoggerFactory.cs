/*
 * Creates a new NLog-backed logger for each requested name.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.logging
{
    class NLogLoggerFactory : ILoggerFactory
    {
        public ILogger CreateLogger(string name)
        {
            return new NLogLogger(name);
        }
    }
}
