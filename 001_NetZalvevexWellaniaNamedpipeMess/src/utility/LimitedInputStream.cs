using System;
using System.IO;

namespace net.zalvevex.wellania.namedpipe.messaging.utility
{
    /// <summary>
    /// Reads at most the number of bytes set by SetLimit, then reports the end of the stream, so a
    /// reader stops at the end of the current frame.
    /// </summary>
    public class LimitedInputStream : InputStream
    {
        private Stream stream;
        private int limit;

        public LimitedInputStream(Stream stream)
        {
            this.stream = stream;
        }

        public void SetLimit(int limit)
        {
            this.limit = limit;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (limit <= 0)
            {
                return 0;
            }
            int read = stream.Read(buffer, offset, Math.Min(count, limit));
            limit -= read;
            return read;
        }
    }
}
