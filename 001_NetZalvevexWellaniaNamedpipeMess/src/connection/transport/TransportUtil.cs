/*
 * Chooses the socket address family for a host by resolving it through DNS. It returns IPv6 only
 * when none of the resolved addresses is anything but IPv6, and IPv4 otherwise or when resolution
 * fails, which is logged as a warning.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{

	using ILogger = net.zalvevex.wellania.namedpipe.messaging.logging.ILogger;
	using LoggerFactory = net.zalvevex.wellania.namedpipe.messaging.logging.LoggerFactory;

	public class TransportUtil
	{

		private static ILogger log = LoggerFactory.GetLogger(typeof(TransportUtil));

		public static System.Net.Sockets.AddressFamily GetAddressFamily(string host)
		{
			System.Net.Sockets.AddressFamily family = System.Net.Sockets.AddressFamily.InterNetwork;
			try
			{
				bool noIPv4 = true;
				foreach (System.Net.IPAddress currIP in System.Net.Dns.GetHostEntry(host).AddressList)
				{
					if (!System.Net.Sockets.AddressFamily.InterNetworkV6.Equals(currIP.AddressFamily))
					{
						noIPv4 = false;
						break;
					}
				}
				// An empty address list also leaves noIPv4 true and so selects IPv6.
				if (noIPv4)
				{
					family = System.Net.Sockets.AddressFamily.InterNetworkV6;
				}
			}
			catch (Exception e)
			{
				log.Warn("Error determining address family of " + host, e);
			}
			return family;
		}
	}
}
