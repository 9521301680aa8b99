using System.Net;
using System.Net.Sockets;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;

namespace Assets.IxvoVo.Scripts.Multiplayer.Transport {
    /// <inheritdoc cref="Transport" />
    /// <summary>
    /// Implementing the UDP protocol as a Transport.  Typically used for performace critical datagrams.
    /// </summary>
    public class UDPTransport : Transport {
        /// <summary>
        /// Host of the UDP Server.
        /// </summary>
        private string host;

        /// <summary>
        /// Monitored port on the supplied host for the UDP Server
        /// </summary>
        private int port;

        /// <summary>
        /// The UdpClient being used by this UDPTransport instance.
        /// </summary>
        private UdpClient udpClient;

        public UDPTransport(string host, int port) {
            this.host = host;
            this.port = port;
        }

        /// <inheritdoc />
        public byte[] Read() {
            // This endpoint accepts any sender. Receive fills it with the actual remote address,
            // which is then thrown away.
            IPEndPoint current = new IPEndPoint(IPAddress.Any, 0);
            // Checking Available first keeps Read from blocking. It returns null when no datagram
            // is waiting. Start must run before this or udpClient is null.
            if(udpClient.Available > 0) {
                return udpClient.Receive(ref current);
            }
            return null;
        }

        /// <inheritdoc />
        public void Write(byte[] b, int len) {
            // This sends to the host and port fixed by Connect in Start.
            udpClient.Send(b, len);
        }

        /// <inheritdoc />
        public ushort GetPort() {
            // This returns the local port that was bound when the socket connected, not the server
            // port.
            return (ushort)((IPEndPoint)udpClient.Client.LocalEndPoint).Port;
        }

        /// <inheritdoc />
        public void Start() {
            // The address family is chosen to match the host, so a client built for IPv4 does not
            // try to connect to an IPv6 host or the other way round.
            AddressFamily ipv = TransportUtil.GetAddressFamily(host);
            udpClient = new UdpClient(ipv);
            udpClient.Connect(host, port);
        }

        /// <inheritdoc />
        public void Close() {
            if (udpClient != null) {
                udpClient.Close();
            }
        }
    }
}
