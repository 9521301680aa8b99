/*
 * Creates a new ConsoleLogger for each requested name; nothing is cached.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.logging
{
    class ConsoleLoggerFactory : ILoggerFactory
    {
        public ILogger CreateLogger(string name)
        {
            return new ConsoleLogger(name);
        }
    }
}
