namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    using MessageServiceTransport = connection.transport.MessageServiceTransport;
    using ILogger = logging.ILogger;
    using LoggerFactory = logging.LoggerFactory;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The Proxy Factory of the Message Service
    /// </summary>
    public class ProxyFactory : Closeable
    {
        /// <summary>
        /// Shared across all factories; log output is tagged with this type.
        /// </summary>
        private static ILogger log = LoggerFactory.GetLogger(typeof(ProxyFactory));

        public MessageService<MessageServiceTransport> messageService { get; private set; }

        /// <summary>
        /// Next numeric suffix for generated ids; only read and advanced under the proxies lock.
        /// </summary>
        private int currentIdIndex = 0;
        /// <summary>
        /// Cleared once by close and never set back, so a closed factory rejects every later
        /// create.
        /// </summary>
        private bool running = true;
        /// <summary>
        /// Keyed by proxy id; also serves as the lock object for running and currentIdIndex.
        /// </summary>
        private Dictionary<string, Proxy> proxies = new Dictionary<string, Proxy>();
        private string prefix;

        public ProxyFactory(MessageService<MessageServiceTransport> messageService, string prefix)
        {
            this.messageService = messageService;
            this.prefix = prefix;
        }

        /// <summary>
        /// Create a proxy
        /// </summary>
        /// <param name="messageable">The Messagable object that this proxy
        /// will internal created</param>
        /// <returns>A new proxy</returns>
        public Proxy createProxy(Messageable messageable)
        {
            // Ids come from prefix plus a counter, so prefix "c" yields "c0", "c1" and so on.
            return createProxy(generateNewProxyId(), messageable);
        }

        /// <summary>
        /// Create a new proxy with a given proxy id
        /// </summary>
        /// <param name="proxyId">Proxy id</param>
        /// <returns>A new proxy</returns>
        public virtual Proxy createProxy(string proxyId, Messageable messageable)
        {
            // The proxy is built outside the lock, so a create racing with close may build a proxy
            // that is then refused.
            Proxy proxy = messageable.createProxy(messageService, proxyId);

            lock (proxies)
            {
                // Checked under the same lock close takes, so no proxy can be added after close
                // has copied the map.
                if (!running)
                {
                    log.Error(String.Format("Attempted to create proxy {0} on closed message service", messageable));
                    throw new InvalidOperationException();
                }
                // Dictionary.Add throws ArgumentException on a duplicate id, leaving the existing
                // proxy in place.
                proxies.Add(proxyId, proxy);
            }

            return proxy;
        }

        /// <summary>
        /// Gets a Proxy give the ID of the Proxy
        /// </summary>
        /// <param name="proxyId">ID of the proxy</param>
        /// <returns>A proxy</returns>
        public Proxy getProxy(string proxyId)
        {
            lock (proxies)
            {
                try
                {
                    // An unknown id returns null rather than throwing.
                    return proxies[proxyId];
                }
                catch (KeyNotFoundException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// removeProxy
        /// </summary>
        public void remove(Proxy proxy)
        {
            lock (proxies)
            {
                // Removes by id; removing a proxy that is not registered does nothing.
                proxies.Remove(proxy.ID);
            }
        }

        /// <summary>
        /// Gracefully closes the proxy factory, there can be no more proxies.
        /// </summary>
        public void close()
        {
            // Proxies are copied out so their callbacks run outside the lock and cannot deadlock
            // against it.
            List<Proxy> proxyList = new List<Proxy>();

            lock (proxies)
            {
                running = false;
                proxyList.AddRange(proxies.Values);
                proxies.Clear();
            }

            foreach (Proxy proxy in proxyList)
            {
                // Runs after the map is cleared, so a proxy calling remove from here finds nothing
                // to remove.
                proxy.messageServiceClosed();
            }
        }

        private string generateNewProxyId()
        {
            lock (proxies)
            {
                // The counter is an int; past int.MaxValue it wraps negative and ids keep being
                // generated.
                string toReturn = prefix + currentIdIndex;
                currentIdIndex++;
                return toReturn;
            }
        }
    }
}
