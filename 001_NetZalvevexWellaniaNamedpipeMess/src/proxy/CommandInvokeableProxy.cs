/*
 * Callee side of a command. It receives CMD_INVOKE and CMD_STATUS_INVOKE messages, runs
 * invocations through the message service's command invoke queue, and answers status checks. Each
 * received invocation is kept in TASKS_IN_PROGRESS under its invocation index from enqueue until
 * its outcome is settled, and a status check reports exactly that membership. For synchronous
 * calls the entry is removed only once messageSent confirms the CMD_RESPONSE went out, or when
 * sending it fails. For asynchronous calls it is removed as soon as the task completes.
 */
using System;
using System.Collections.Generic;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    public class CommandInvokeableProxy : CommandProxy<CommandInvokeable>
    {
        private static ILogger log = LoggerFactory.GetLogger(typeof(CommandInvokeableProxy));
        private CommandInvokeQueue invokeQueue;
        private Dictionary<long, CommandInvokeTask> TASKS_IN_PROGRESS = new Dictionary<long, CommandInvokeTask>();

        public CommandInvokeableProxy(MessageService<MessageServiceTransport> messageService, string id, CommandInvokeable commandInvokeable) : base(messageService, id, commandInvokeable)
        {
            invokeQueue = messageService.CommandInvokeQueue;
        }

        protected override void validate(Message message)
        {
            base.validate(message);
            // CREATE and DESTROY pass validation too. DESTROY is handled by the base receive,
            // while CREATE reaches process but matches neither branch there.
            if (Operation.CMD_INVOKE != message.Payload.Operation && Operation.CMD_STATUS_INVOKE != message.Payload.Operation && Operation.CREATE != message.Payload.Operation && Operation.DESTROY != message.Payload.Operation)
            {
                throw new MessageException("Cannot accept non command invoke message");
            }
        }

        protected override void process(Message message)
        {
            MessageData data = message.Payload.Data;
            Metadata metadata = message.Payload.Metadata;
            if (Operation.CMD_INVOKE == message.Payload.Operation)
            {
                long commandInvocationIndex = getCommandInvocationIndex(metadata);
                CommandInvokeTask commandInvokeTask;
                lock (TASKS_IN_PROGRESS)
                {
                    // An index already in the map means the same invocation arrived twice, so it
                    // is rejected before a second task is created.
                    if (TASKS_IN_PROGRESS.ContainsKey(commandInvocationIndex))
                    {
                        throw new ArgumentException("Received duplicate invocation: " + commandInvocationIndex);
                    }
                    commandInvokeTask = new CommandInvokeTask(this, this.Messageable, data, metadata);
                    TASKS_IN_PROGRESS.Add(commandInvocationIndex, commandInvokeTask);
                }
                this.invokeQueue.enqueue(commandInvokeTask);
            }
            else if (Operation.CMD_STATUS_INVOKE == message.Payload.Operation)
            {
                long invocationIndex = getCommandInvocationIndex(metadata);
                bool inProgress = false;
                lock (TASKS_IN_PROGRESS)
                {
                    // Membership alone decides the answer. A missing index, whether never received
                    // or already cleared, is reported as not in progress, which
                    // CommandInvokerProxy turns into FAILED.
                    inProgress = TASKS_IN_PROGRESS.ContainsKey(invocationIndex);
                }
                Metadata outgoingMetadata = this.constructData(invocationIndex);
                outgoingMetadata.InProgress = inProgress;
                try
                {
                    this.sendMessage(Operation.CMD_STATUS_RESPONSE, null, outgoingMetadata);
                }
                catch (Exception e)
                {
                    log.Error("Error sending status response", e);
                }
            }
        }

        /// <summary>
        /// Called from CommandInvokeTask.execute once the invokeable has returned or thrown.
        /// </summary>
        public void complete(CommandInvokeTask task)
        {
            long commandInvocationIndex = getCommandInvocationIndex(task.Metadata);
            if (task.Metadata.Synchronous)
            {
                Metadata metadata = this.constructData(commandInvocationIndex);
                metadata.Exception = task.Exception;
                try
                {
                    // The task stays registered so that status checks keep reporting it as in
                    // progress until messageSent removes it.
                    this.sendMessage(Operation.CMD_RESPONSE, task.Response, metadata);
                }
                catch (Exception e)
                {
                    log.Error("Error sending response", e);
                    this.clearTask(commandInvocationIndex);
                }
            }
            else
            {
                this.clearTask(commandInvocationIndex);
            }
        }

        public override void messageSent(Message message)
        {
            if (Operation.CMD_RESPONSE == message.Payload.Operation)
            {
                long commandInvocationIndex = getCommandInvocationIndex(message.Payload.Metadata);
                // clearTask uses the dictionary indexer, which throws KeyNotFoundException if the
                // index was already removed.
                this.clearTask(commandInvocationIndex).responseSent();
            }
        }

        private CommandInvokeTask clearTask(long invocationIndex)
        {
            lock (this.TASKS_IN_PROGRESS)
            {
                CommandInvokeTask task = this.TASKS_IN_PROGRESS[invocationIndex];
                this.TASKS_IN_PROGRESS.Remove(invocationIndex);
                return task;
            }
        }
    }
}
