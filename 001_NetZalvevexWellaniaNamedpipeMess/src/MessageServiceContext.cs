/*
 * Exposes the settings a message service needs: transport address, name, connection retry values,
 * timeouts, and the contexts that supply command invokers and forged commands.
 */
namespace net.zalvevex.wellania.namedpipe.messaging
{
    using ForgedCommandContext = command.forged.ForgedCommandContext;
    using command;
    using CommandInvoker = proxy.CommandInvoker;

    public interface MessageServiceContext
    {
        string TransportUri { get; }
        string MessageServiceName { get; }
        /// <summary>
        /// Only these two retry settings are writable.
        /// </summary>
        int MaxConnectAttempts { get; set; }
        int ConnectRetryInterval { get; set; }
        CommandInvokersContext<CommandInvoker> CommandInvokersContext { get; }
        ForgedCommandContext ForgedCommandContext { get; }
        int IdleTimeout { get; }
        int AckInterval { get; }
    }
}
