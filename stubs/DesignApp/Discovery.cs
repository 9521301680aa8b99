// Part of the stand-in for the remote design application (see Program.cs): the design application's side of the
// viewer's multicast discovery, on the loopback only.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DesignApp;

public static class Discovery
{
    // The design application's side of the viewer's discovery: it hears the viewer's announcements on the multicast
    // group (joined on the loopback interface) and answers each announcing viewer once with a connection request to
    // the viewer's TCP port 31816 at the announcement's source, listing this server's address. Both packets are a
    // 2-byte magic number, version 1 (4 bytes), the body's length (2 bytes, big-endian), key=value lines, a footer.
    // Closing the returned client stops it.
    public static UdpClient Answer(int port)
    {
        var group = IPAddress.Parse("239.9.4.16");
        var udp = new UdpClient();
        udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        udp.Client.Bind(new IPEndPoint(group, 9416));
        udp.JoinMulticastGroup(group, IPAddress.Loopback);
        Console.WriteLine("listening for viewers on " + group + ":9416 (loopback)");
        var answered = new HashSet<string>();
        new Thread(() =>
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] packet;
                try { packet = udp.Receive(ref from); } catch (Exception) { return; }
                if (packet.Length < 10 || packet[0] != 0x1C || packet[1] != 0xED || !answered.Add(from.ToString())) continue;
                string heard = Encoding.ASCII.GetString(packet, 8, Math.Min((packet[6] << 8) | packet[7], packet.Length - 8));
                Console.WriteLine("viewer announced from " + from + ": " + heard.Trim().Replace('\n', ' '));
                string body = "identifier=DesignApp-" + port + "\naddress=127.0.0.1\ndescription=Design application on port " + port + "\n";
                byte[] request = [0x1C, 0xEC, 0, 0, 0, 1, (byte)(body.Length >> 8), (byte)body.Length, .. Encoding.ASCII.GetBytes(body), 0xE3, 0x13];
                try
                {
                    using var tcp = new TcpClient();
                    tcp.Connect(from.Address, 31816);
                    tcp.GetStream().Write(request);
                    Console.WriteLine("sent the connection request to " + from.Address + ":31816");
                }
                catch (Exception e) { Console.WriteLine("connection request to " + from.Address + " failed: " + e.Message); }
            }
        }) { IsBackground = true }.Start();
        return udp;
    }
}
