/*
 * Caller side of a command. Invoke sends a CMD_INVOKE and, when the invoker requires a response,
 * blocks until the peer's CMD_RESPONSE arrives, sending status checks while it waits. Each call
 * gets a CommandInvocation with a fresh index in AWAITING_RESPONSE. The caller waits on that
 * object's monitor, and process updates its status and data and pulses it. Closing the message
 * service marks every waiting invocation SEND_FAILED and blocks new ones. evaluateResponse turns
 * the final status into a return value or a CommandInvokeException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    public class CommandInvokerProxy : CommandProxy<CommandInvoker>
    {
        private static ILogger log = LoggerFactory.GetLogger(typeof(CommandInvokerProxy));
        private bool closed;
        /// <summary>
        /// Holds the next invocation index. It starts at 0 and is only read and incremented under
        /// the AWAITING_RESPONSE lock.
        /// </summary>
        private long sentIndex;
        /// <summary>
        /// Milliseconds to wait for a response before sending a status check.
        /// </summary>
        private const int STATUS_CHECK_INTERVAL = 5000;
        private Dictionary<long, CommandInvocation> AWAITING_RESPONSE = new Dictionary<long, CommandInvocation>();

        public CommandInvokerProxy()
        {
        }

        public CommandInvokerProxy(MessageService<MessageServiceTransport> messageService, string id, CommandInvoker commandInvoker)
            : base(messageService, id, commandInvoker)
        {
        }

        /// <summary>
        /// Returns the response data when the invoker requires a response, and MessageData.Empty
        /// otherwise, though the call is still sent.
        /// </summary>
        public virtual MessageData Invoke(MessageData args)
        {
            CommandInvocation commandInvocation = null;
            try
            {
                commandInvocation = this.getNewCommandInvocation(); 
                this.invokeCommand(commandInvocation, args);
                this.evaluateResponse(commandInvocation);

                return this.Messageable.ResponseRequired ? commandInvocation.Data : MessageData.Empty;
            }
            finally
            {
                // The entry is removed in every case, so a response or status reply arriving after
                // this point finds no invocation and process drops it.
                if (commandInvocation != null)
                {
                    lock (AWAITING_RESPONSE)
                    {
                        AWAITING_RESPONSE.Remove(commandInvocation.Index);
                    }
                }
            }
        }

        /// <summary>
        /// Example: with sentIndex 0 the first call gets index 0, is stored under 0, and leaves
        /// sentIndex at 1. Once the service is closed, no new index is handed out.
        /// </summary>
        private CommandInvocation getNewCommandInvocation()
        {
            CommandInvocation invocation = null;
            lock (AWAITING_RESPONSE)
            {
                if (closed)
                {
                    throw new CommandInvokeException("Message service closed");
                }
                invocation = new CommandInvocation(sentIndex);
                AWAITING_RESPONSE.Add(sentIndex, invocation);
                sentIndex++;
            }
            return invocation;
        }

        protected void invokeCommand(CommandInvocation commandInvocation, MessageData args)
        {
            // The invocation's monitor is held from before the send, so process cannot record a
            // reply until this thread is inside Monitor.Wait. A fast response is therefore never
            // applied before IN_PROGRESS is set.
            lock (commandInvocation)
            {
                try
                {
                    Metadata metadata = constructData(commandInvocation.Index);
                    sendMessage(Operation.CMD_INVOKE, args, metadata);
                    // Without a required response, the call counts as complete as soon as the send
                    // returns.
                    if (!this.Messageable.ResponseRequired)
                    {
                        commandInvocation.setCommandInvocationStatus(CommandInvocationStatus.COMPLETE);
                    }
                    else
                    {
                        commandInvocation.setCommandInvocationStatus(CommandInvocationStatus.IN_PROGRESS);
                        while (CommandInvocationStatus.IN_PROGRESS.Equals(commandInvocation.getCommandInvocationStatus()))
                        {
                            // Monitor.Wait releases the lock for up to 5000 ms and returns early
                            // when process or notifySendFailed pulses.
                            this.wait(commandInvocation, STATUS_CHECK_INTERVAL);
                            if (CommandInvocationStatus.IN_PROGRESS.Equals(commandInvocation.getCommandInvocationStatus()))
                            {
                                // The status is still IN_PROGRESS after the interval, so the code
                                // asks the peer whether the invocation is still running. It then
                                // waits without a time limit until a status reply, the response or
                                // service closure moves the status off STATUS_CHECK. An
                                // in-progress answer restores IN_PROGRESS and the outer loop waits
                                // another interval; any other status ends the loop.
                                commandInvocation.setCommandInvocationStatus(CommandInvocationStatus.STATUS_CHECK);
                                metadata = constructData(commandInvocation.Index);
                                this.sendMessage(Operation.CMD_STATUS_INVOKE, null, metadata);
                                this.waitForStatusChange(commandInvocation, -1, CommandInvocationStatus.STATUS_CHECK);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure here, including a send error, is wrapped, and the finally in
                    // Invoke still removes the entry.
                    throw new CommandInvokeException("Command invocation threw an exception", e);
                }
            }
        }

        private void waitForStatusChange(CommandInvocation commandInvocation, int timeout, CommandInvocationStatus commandInvocationStatus)
        {
            while (commandInvocationStatus.Equals(commandInvocation.getCommandInvocationStatus()))
            {
                // A timeout of -1 is Timeout.Infinite, so this only returns on a pulse; the loop
                // goes back to waiting if it wakes without a status change.
                this.wait(commandInvocation, timeout);
            }
        }

        private void wait(CommandInvocation commandInvocation, int timeout)
        {
            Monitor.Wait(commandInvocation, timeout);
        }

        /// <summary>
        /// Only COMPLETE returns normally. With a required response, a null payload or an exception
        /// string from the callee becomes a CommandInvokeException. Without one, COMPLETE is
        /// accepted as it is.
        /// </summary>
        protected void evaluateResponse(CommandInvocation commandInvocation)
        {
            if (CommandInvocationStatus.COMPLETE.Equals(commandInvocation.getCommandInvocationStatus()))
            {
                if (Messageable.ResponseRequired)
                {
                    if (commandInvocation.Data == null)
                    {
                        throw new CommandInvokeException("Command received invalid null response");
                    }
                    if (commandInvocation.Metadata.HasException())
                    {
                        throw new CommandInvokeException(commandInvocation.Metadata.Exception);
                    }
                }
            }
            else if (CommandInvocationStatus.SEND_FAILED.Equals(commandInvocation.getCommandInvocationStatus()))
            {
                throw new CommandInvokeException("Command "
                    + this.Messageable.getType()
                    + ", index=" + commandInvocation.Index
                    + ", failed to execute");
            }
            else if (CommandInvocationStatus.FAILED.Equals(commandInvocation.getCommandInvocationStatus()))
            {
                throw new CommandInvokeException("Command "
                    + this.Messageable.getType()
                    + ", index=" + commandInvocation.Index
                    + ", did not execute and is no longer running");
            }
            else
            {
                throw new CommandInvokeException("Command "
                    + this.Messageable.getType()
                    + ", index=" + commandInvocation.Index
                    + ", failed to complete for unknown reason, status: " + commandInvocation.getCommandInvocationStatus());
            }
        }

        protected override void validate(Message message)
        {
            base.validate(message);
            if (Operation.CMD_RESPONSE != message.Payload.Operation && Operation.CMD_STATUS_RESPONSE != message.Payload.Operation && Operation.CREATE != message.Payload.Operation && Operation.DESTROY != message.Payload.Operation)
            {
                throw new MessageException("Cannot accept non command response message");
            }
        }

        protected override void process(Message message)
        {
            MessageData data = message.Payload.Data;
            Metadata metadata = message.Payload.Metadata;
            // Replies for indexes no longer awaited, for example after Invoke has finished, are
            // ignored.
            CommandInvocation commandInvocation = this.getCommandInvocation(metadata);
            if (commandInvocation == null)
            {
                return;
            }
            lock (commandInvocation)
            {
                CommandInvocationStatus status;
                if (Operation.CMD_STATUS_RESPONSE == message.Payload.Operation)
                {
                    // A status reply that arrives after the real response must not turn a
                    // completed call into FAILED.
                    if (CommandInvocationStatus.COMPLETE.Equals(commandInvocation.getCommandInvocationStatus()))
                    {
                        return;
                    }
                    if (metadata.InProgress)
                    {
                        status = CommandInvocationStatus.IN_PROGRESS;
                    }
                    else
                    {
                        // The callee no longer tracks the index, so the call is treated as lost.
                        status = CommandInvocationStatus.FAILED;
                    }
                }
                else
                {
                    status = CommandInvocationStatus.COMPLETE;
                    commandInvocation.Data = data;
                    commandInvocation.Metadata = metadata;
                }
                commandInvocation.setCommandInvocationStatus(status);
                // PulseAll wakes the invoking thread whether it is in the timed wait or in
                // waitForStatusChange.
                Monitor.PulseAll(commandInvocation);
            }
        }

        protected override Metadata constructData(long invocationIndex)
        {
            Metadata metadata = base.constructData(invocationIndex);
            // Synchronous tells the callee whether to send back a CMD_RESPONSE;
            // CommandInvokeableProxy.complete reads it.
            metadata.Synchronous = this.Messageable.ResponseRequired;
            return metadata;
        }

        /// <summary>
        /// Locks are taken in this order: AWAITING_RESPONSE first, then each invocation's monitor.
        /// An invocation already COMPLETE keeps that status, because SEND_FAILED cannot replace a
        /// final state.
        /// </summary>
        public override void messageServiceClosed()
        {
            lock (AWAITING_RESPONSE)
            {
                this.closed = true;
                foreach (CommandInvocation invocation in this.AWAITING_RESPONSE.Values)
                {
                    this.notifySendFailed(invocation);
                }
            }
        }

        private void notifySendFailed(CommandInvocation commandInvocation)
        {
            lock (commandInvocation)
            {
                commandInvocation.setCommandInvocationStatus(CommandInvocationStatus.SEND_FAILED);
                Monitor.PulseAll(commandInvocation);
            }
        }

        private CommandInvocation getCommandInvocation(Metadata metadata)
        {
            long commandInvocationIndex = getCommandInvocationIndex(metadata);
            CommandInvocation commandInvocation = null;
            lock (AWAITING_RESPONSE)
            {
                if (AWAITING_RESPONSE.ContainsKey(commandInvocationIndex))
                {
                    commandInvocation = AWAITING_RESPONSE[commandInvocationIndex];
                }
                return commandInvocation;
            }
        }

        protected override Metadata getCreateMetadata()
        {
            // No invocation uses index -1, since indexes start at 0.
            return this.constructData(-1);
        }
    }
}
