using UnityEngine;
using System.Net.Sockets;
using System.Collections.Concurrent;
using Assets.IxvoVo.Scripts.Multiplayer.Transport;
using IxvoVo.Multiplayer;
using System.Linq;
using IxvoVo;

namespace Assets.IxvoVo.Scripts.Multiplayer.Transport
{
    /// <summary>
    /// Read runs off the main thread while the other methods may be called from it, so
    /// implementations should expect concurrent calls. Write takes len separately from b, so len
    /// may be less than b.Length but should not exceed it.
    /// </summary>
    public interface Transport
    {
        /**
         * Reads from the transport, one packet at a time. The returned byte[] format is not
         * guaranteed and may differ from packet to packet. Also, the byte[] returned structure
         * can (and will) change depending on the Transport.
         *
         * This method will block until a packet worth of data is available, which would usually
         * hang the application or increase perceived latency. For this reason it should usually
         * be called in a thread other than the main thread. 
         */
        byte[] Read();

        /**
         * Writes into the transport. In SocketTransport implementation, this method is a no-op;
         * to send data over the SocketTransport, subscribe to its notifyOnWrite delegate.
         */
        void Write(byte[] b, int len);

        /** The port number in which this transport is running, zero if still unknown. */
        ushort GetPort();

        /** Starts the transport, which will expose it for writing and opening listeners. */
        void Start();

        /** Closes the transport, which will no longer accept packets for reading. */
        void Close();
    }
}
