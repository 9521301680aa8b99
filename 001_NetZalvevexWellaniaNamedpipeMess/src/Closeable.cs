namespace net.zalvevex.wellania.namedpipe.messaging
{
    /// <summary>
    /// Closeable -- A generic interface that says the class can close
    /// </summary>
	public interface Closeable
	{
        /// <summary>
        /// Closes the class down gracefully
        /// </summary>
		void close();
	}
}
