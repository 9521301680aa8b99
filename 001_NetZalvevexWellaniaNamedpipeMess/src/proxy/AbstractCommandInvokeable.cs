/*
 * Base for the receiving side of a command. Subclasses implement the out-parameter invoke, and the
 * one-argument invoke wraps it to return the result directly; that is the form CommandInvokeTask
 * calls. createProxy pairs the invokeable with a CommandInvokeableProxy, and setProxy stores the
 * proxy it is given, accepting only that proxy type. responseSent and proxyDestroyed are empty
 * hooks for subclasses.
 */
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.message;
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    public abstract class AbstractCommandInvokeable : CommandInvokeable
    {
        protected CommandInvokeableProxy Proxy { get; private set; }

        public AbstractCommandInvokeable()
        {
        }

        public virtual void setProxy(Proxy proxy)
        {
            if (proxy is CommandInvokeableProxy)
            {
                this.Proxy = (CommandInvokeableProxy)proxy;
            }
            else
            {
                throw new ArgumentException("Proxy of wrong type. CommandInvokeableProxy required, received: " + proxy.GetType());
            }
        }

        public virtual void responseSent()
        {
        }

        public virtual void proxyDestroyed()
        {
        }

        public abstract string getType();

        public abstract void invoke(MessageData args, out MessageData result);

        public MessageData invoke(MessageData args)
        {
            MessageData result;
            this.invoke(args, out result);
            return result;
        }


        public Proxy createProxy(MessageService<MessageServiceTransport> messageService, string proxyId)
        {
            return new CommandInvokeableProxy(messageService, proxyId, this);
        }

    }
}
