namespace net.zalvevex.wellania.namedpipe.messaging
{
    /// <summary>
    /// MessageServiceThread -- a worker of the message service that runs on its own thread.
    /// </summary>
    public interface MessageServiceThread
    {
        void start();
        void close();
    }
}
