/*
 * Supplies readers and writers bound to a given stream, both for regular messages and for the
 * handshake exchange.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    using System.IO;

    /// <summary>
    /// MessageProtocolContext -- Supplies the readers and writers for a message protocol
    /// </summary>
    public interface MessageProtocolContext
    {
        MessageWriter Writer(Stream stream);
        MessageReader Reader(Stream stream);
        /// <summary>
        /// Server and client handshake types mirror each other: one side's writer type matches the
        /// other side's reader type.
        /// </summary>
        MessagingReader<HandshakeRequest> ServerVerificationReader(Stream stream);
        MessagingWriter<HandshakeResponse> ServerVerificationWriter(Stream stream);
        MessagingReader<HandshakeResponse> ClientVerificationReader(Stream stream);
        MessagingWriter<HandshakeRequest> ClientVerificationWriter(Stream stream);
        MessageProtocol getMessageProtocol();
    }
}
