namespace net.zalvevex.wellania.namedpipe.messaging
{
    using MessageCreateable = proxy.MessageCreateable;
    using Messageable = proxy.Messageable;
    using Proxy = proxy.Proxy;
    using CommandInvoker = proxy.CommandInvoker;
    using MessageServiceTransport = connection.transport.MessageServiceTransport;
    using System.Collections.Generic;

    /// <summary>
    /// MessageService -- Interface for the general MessageService for sending and receiving messages. 
    /// </summary>
    public interface MessageService<T> where T : MessageServiceTransport
    {
        /// <summary>
        /// Starts the MessageService.
        /// </summary>
        void start();

        /// <summary>
        /// Starts the MessageService with a list of ancillary services.
        /// </summary>
        void start(IEnumerable<AncillaryService> ancillaryServices);

        /// <summary>
        /// Creates a new Proxy with a given Messageable
        /// </summary>
        /// <param name="messageable">The Messageable</param>
        /// <returns>A Proxy</returns>
        Proxy createProxy(Messageable messageable);

        /// <summary>
        /// Creates a new proxy with a given proxy id and MessageCreateable objects.
        /// </summary>
        /// <param name="proxyId">Proxy ID</param>
        /// <param name="createable">Createable Messageble</param>
        /// <returns>Created proxy</returns>
		Proxy createProxy(string proxyId, MessageCreateable createable);

        /// <summary>
        /// Returns a proxy by its proxy ID.
        /// </summary>
        /// <param name="proxyId">Proxy ID</param>
        /// <returns>Proxy</returns>
        Proxy getProxy(string proxyId);

        /// <summary>
        /// Removes a proxy
        /// </summary>
        /// <param name="proxy">Proxy</param> 
        void removeProxy(Proxy proxy);

        /// <summary>
        /// IMessageSender sending class
        /// </summary>
        IMessageSender MessageSender { get; }

        /// <summary>
        /// Message Registry of sent messages that need to be ACKed
        /// </summary>
        MessageRegistry MessageRegistry { get; }

        /// <summary>
        /// Called when the transport is broken with an exception
        /// </summary>
        void transportBroken();

        /// <summary>
        /// Called when the transport is broken but other abilities are 
        /// closing underneath it. (INTERNAL ONLY)
        /// </summary>
        void transportBrokenWhileClosing();
        

        /// <summary>
        /// Prepares the MessageService for close
        /// </summary>
        void prepareForClose(bool notify);

        /// <summary>
        /// Gracefully closes the message service.
        /// </summary>
        void close();

        /// <summary>
        /// Retrieves a command by its class
        /// </summary>
        /// <typeparam name="CmdClass">Class of the command</typeparam>
        /// <returns>Command</returns>
        CmdClass getCommand<CmdClass>() where CmdClass : CommandInvoker;

        /// <summary>
        /// Gets a forged command by its class
        /// </summary>
        /// <typeparam name="CmdClass">Class of the command returned</typeparam>
        /// <returns>Forged Command</returns>
        CmdClass getForgedCommand<CmdClass>();

        /// <summary>
        /// The CommandInvokeQueue acquired for the MessageService thread
        /// </summary>
        CommandInvokeQueue CommandInvokeQueue { get; }
    }

    /// <summary>
    /// TransportFactory -- Sets up transport required for making a connection.
    /// </summary>
    public interface TransportFactory<T> where T : connection.transport.Transport
    {
        /// <summary>
        /// Connnects to the transport factory connection
        /// </summary>
        T Create();
        /// <summary>
        /// Properties of the connection this factory's transports are created for.
        /// </summary>
        ConnectionProperties ConnectionProperties { get; }
    }
}
