namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    using System.IO;

    /// <summary>
    /// ConnectionVerifier -- Interface for the connection verifier classes.
    /// </summary>
    public interface ConnectionVerifier<T> where T : Transport
    {
        /// <summary>
        /// Performs connection verification given an inputStream and outputStream.
        /// </summary>
        /// <param name="inputStream">Incoming stream</param>
        /// <param name="outputStream">Outgoing stream</param>
        void verify(Stream inputStream, Stream outputStream);
    }
}
