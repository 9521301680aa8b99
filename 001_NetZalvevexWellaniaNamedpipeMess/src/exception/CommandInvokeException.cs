/*
 * A MessageException subtype for command invocation errors, taking a message and optionally an
 * inner cause.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.exception
{
    public class CommandInvokeException : MessageException
    {
        public CommandInvokeException(string message) : base(message) { }
        public CommandInvokeException(string message, Exception cause) : base(message, cause) { }
    }
}
