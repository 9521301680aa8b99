using net.zalvevex.wellania.namedpipe.messaging.logging;
using System.Collections.Generic;
using System.IO;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io
{
    /**
     * Don't create streams outside of this class. The streams must be cached so duplicate streams aren't wrapped around the same stream instance.
     */
    public class ProtobufStreamFactory
    {
        // Streams can be both InputStream and OutputStream. They should not be both InputStream and ProtobufInputStream,
        // there should be a 1:1 relationship between each Stream type and wrapper class instance.
        private enum StreamType { INPUT, OUTPUT }
        /// <summary>
        /// A separate map for each direction, so one duplex Stream can have both an input wrapper
        /// and an output wrapper, with only one of each.
        /// </summary>
        private IDictionary<StreamType, IDictionary<Stream, ProtobufStream>> allStreams = new Dictionary<StreamType, IDictionary<Stream, ProtobufStream>>();

        public ProtobufInputStream getOrCreateInputStream(Stream stream)
        {
            // One lock covers both directions, because getStreams may add to the shared outer
            // dictionary.
            lock (allStreams)
            {
                ProtobufInputStream protobufInputStream;
                IDictionary<Stream, ProtobufStream> streams = getStreams(StreamType.INPUT);
                // Returning the cached wrapper keeps two readers from sharing, and splitting, the
                // same underlying stream.
                if (streams.ContainsKey(stream))
                {
                    protobufInputStream = (ProtobufInputStream)streams[stream];
                }
                else
                {
                    protobufInputStream = new ProtobufInputStream(stream);
                    streams.Add(stream, protobufInputStream);
                }
                return protobufInputStream;
            }
        }

        public ProtobufOutputStream getOrCreateOutputStream(Stream stream)
        {
            lock (allStreams)
            {
                ProtobufOutputStream protobufOutputStream;
                IDictionary<Stream, ProtobufStream> streams = getStreams(StreamType.OUTPUT);
                if (streams.ContainsKey(stream))
                {
                    protobufOutputStream = (ProtobufOutputStream)streams[stream];
                }
                else
                {
                    protobufOutputStream = new ProtobufOutputStream(stream);
                    streams.Add(stream, protobufOutputStream);
                }
                return protobufOutputStream;
            }
        }

        /// <summary>
        /// Creates the per-direction map the first time it is needed. Callers must already hold the
        /// allStreams lock.
        /// </summary>
        private IDictionary<Stream, ProtobufStream> getStreams(StreamType streamType)
        {
            IDictionary<Stream, ProtobufStream> streams;
            if (allStreams.ContainsKey(streamType))
            {
                streams = allStreams[streamType];
            }
            else
            {
                streams = new Dictionary<Stream, ProtobufStream>();
                allStreams.Add(streamType, streams);
            }
            return streams;
        }
    }
}
