/*
 * A server is started, then receives transport callbacks: when the server transport is ready, when
 * a started transport arrives with its connection properties, and when server or client
 * connections fail.
 */
namespace net.zalvevex.wellania.namedpipe.messaging
{
    using ServerTransport = connection.transport.ServerTransport;
    using ServerStartedTransport = connection.transport.ServerStartedTransport;
    using CommandInvoker = proxy.CommandInvoker;
    using System;

    /// <summary>
    /// MessageServiceServer -- Server side that accepts client connections and
    /// runs a MessageService for each of them.
    /// </summary>
    public interface MessageServiceServer
    {
        string Name { get; }
        void start();
        void serverTransportReady(ServerTransport transport);
        void serverTransportStarted(ServerStartedTransport transport, ConnectionProperties properties);
        void serverConnectionFailed(Exception e);
        void newClientConnectionFailed(Exception e);
        /// <summary>
        /// Reports that a started message service has closed.
        /// </summary>
        void closed(ServerStartedMessageService messageService);
        void close();
        CmdClass getBroadcastCommand<CmdClass>() where CmdClass : CommandInvoker;
        /// <summary>
        /// Unlike getBroadcastCommand, this type argument has no CommandInvoker constraint.
        /// </summary>
        CmdClass getForgedBroadcastCommand<CmdClass>();
    }
}
