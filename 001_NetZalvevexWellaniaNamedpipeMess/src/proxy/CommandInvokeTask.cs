/*
 * Runs one received command on the callee side. execute calls the invokeable with the received
 * data, keeps its response, and always reports back through the proxy's complete, which decides
 * whether to send a reply. If the call throws and the caller asked for a synchronous reply, the
 * exception becomes a text description that travels back in the response metadata; for
 * asynchronous calls it is only logged. responseSent passes on the proxy's notice that the
 * response went out to the invokeable.
 */
using System;
using System.Text;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{

    public class CommandInvokeTask
    {
        private static ILogger log = LoggerFactory.GetLogger(typeof(CommandInvokeTask));
        public MessageData Data { get; private set; }
        public Metadata Metadata { get; private set; }
        public MessageData Response { get; private set; }
        public string Exception { get; private set; }
        private CommandInvokeableProxy proxy;
        private CommandInvokeable invokeable;

        public CommandInvokeTask(CommandInvokeableProxy proxy, CommandInvokeable invokeable, MessageData data, Metadata metadata)
        {
            this.proxy = proxy;
            this.invokeable = invokeable;
            this.Data = data;
            this.Metadata = metadata;
        }

        public void execute()
        {
            try
            {
                this.Response = invokeable.invoke(Data);
            }
            catch (Exception e)
            {
                if (this.Metadata.Synchronous)
                {
                    this.Exception = getStackTraceAsString(e);
                }
                else
                {
                    log.Warn("Command (" + invokeable.getType() + ") invocation threw unhandled exception", e);
                }
            }
            finally
            {
                this.proxy.complete(this);
            }
        }

        public void responseSent()
        {
            invokeable.responseSent();
        }

        private string getStackTraceAsString(Exception e)
        {
            // Produces, for example, "Command invocation caused the following exception:
            // System.InvalidOperationException - bad state" followed by a newline and the stack
            // trace.
            StringBuilder errorString = new StringBuilder();
            errorString.Append("Command invocation caused the following exception: ");
            errorString.Append(e.GetType());
            errorString.Append(" - ");
            errorString.Append(e.Message);
            errorString.Append("\n");
            errorString.Append(e.StackTrace);
            return errorString.ToString();
        }
    }
}
