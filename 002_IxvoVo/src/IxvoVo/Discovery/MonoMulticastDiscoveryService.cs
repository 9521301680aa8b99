/*
 * Announces this device's SelfDescription to a fixed multicast group and port once per second, on
 * a background thread. The constructor picks the outgoing interface from
 * Settings.discoveryAddress, falling back to any interface, and joins the group. StartBroadcasting
 * launches the loop. StopBroadcasting clears the shared isBroadcasting flag, and the loop then
 * ends after its current sleep. Each pass rebuilds the message from SelfDescription, so changes
 * show up in the next announcement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using UnityEngine;

namespace IxvoVo.Discovery {
    public class MonoMulticastDiscoveryService : MulticastDiscoveryService {
		IPAddress multicastGroupAddress;
        Thread broadcastSendingThread;

		UdpClient sendingClient;
		IPEndPoint remoteMulticastEndpoint;

        public MonoMulticastDiscoveryService() {
			multicastGroupAddress = IPAddress.Parse(MULTICAST_GROUP_ADDRESS_STRING);
			IPAddress localAddress = Settings.discoveryAddress != null ? IPAddress.Parse(Settings.discoveryAddress) : IPAddress.Any;
			sendingClient = new UdpClient();
			// Binds outgoing multicast traffic to the chosen local interface; with IPAddress.Any
			// the system picks the interface.
			sendingClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localAddress.GetAddressBytes());
			sendingClient.JoinMulticastGroup(multicastGroupAddress, localAddress);
			remoteMulticastEndpoint = new IPEndPoint(multicastGroupAddress, MULTICAST_DISCOVERY_PORT);
        }

        protected override void StartBroadcasting() {
            broadcastSendingThread = new Thread(new ThreadStart(BroadcastSendingLoop));
            broadcastSendingThread.Name = "Multicast Broadcasting Thread";
            broadcastSendingThread.IsBackground = true;

            isBroadcasting = true;
			broadcastSendingThread.Start();
        }

        public override void StopBroadcasting() {
            isBroadcasting = false;
        }

        void BroadcastSendingLoop() {

            while(isBroadcasting) {
				string bodyStr = "";
				if (SelfDescription.Identifier != null) {
					bodyStr += "identifier=" + SelfDescription.Identifier + "\n";
				}

				if (SelfDescription.Addresses != null)
				{
					foreach (string address in SelfDescription.Addresses)
					{
						bodyStr += "address=" + address + "\n";
					}
				}

				if (SelfDescription.DescriptionText != null) {
					bodyStr += "description=" + SelfDescription.DescriptionText + "\n";
				}
				
				// Placeholder asterisks reserve room for the framing, and the real bytes overwrite
				// them below. With 8 leading and 2 trailing characters, a 15-character body such
				// as "identifier=abc\n" yields a 25-byte buffer.
				var discoveryContentsStr = new string('*', ANNOUNCEMENT_CONTENTS_OFFSET_START) + bodyStr + new string('*', ANNOUNCEMENT_CONTENTS_OFFSET_END);
				var discoveryMessageBuffer = Encoding.ASCII.GetBytes(discoveryContentsStr);   // makes a byte array to the length of the announcement.

				int offset = 0;

				// Copies the Magic Number to the Beginning of the Buffer
				ANNOUNCEMENT_MAGIC_NUMBER_HEADER.CopyTo(discoveryMessageBuffer, offset);
				offset += ANNOUNCEMENT_MAGIC_NUMBER_HEADER.Length;

				ANNOUNCEMENT_VERSION_NUMBER.CopyTo(discoveryMessageBuffer, offset);
				offset += ANNOUNCEMENT_VERSION_NUMBER.Length;

				// The body length goes out as two bytes, high byte first; on little-endian
				// machines the BitConverter bytes are reversed to get that order, so 15 becomes
				// 0x00, 0x0F.
				byte[] bodyLengthBuffer = BitConverter.GetBytes((ushort)bodyStr.Length);
				if (BitConverter.IsLittleEndian) {
					bodyLengthBuffer = bodyLengthBuffer.Reverse().ToArray();
				}

				bodyLengthBuffer.CopyTo(discoveryMessageBuffer, offset);
				offset += bodyLengthBuffer.Length;


				// Copies the Magic Word to the end.
				ANNOUNCEMENT_MAGIC_NUMBER_FOOTER.CopyTo(discoveryMessageBuffer, discoveryMessageBuffer.Length - ANNOUNCEMENT_CONTENTS_OFFSET_END);
				offset += ANNOUNCEMENT_MAGIC_NUMBER_FOOTER.Length;

				// Send message
				sendingClient.Send(discoveryMessageBuffer, discoveryMessageBuffer.Length, remoteMulticastEndpoint);
				// Sleeps one second between announcements, so a stop request takes effect within
				// about a second.
				Thread.Sleep(1000);
            }
        }
    }
}
