namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io {
    /// <summary>
    /// A protobuf wrapper around one direction of a pipe stream
    /// </summary>
    public interface ProtobufStream {
    }
}
