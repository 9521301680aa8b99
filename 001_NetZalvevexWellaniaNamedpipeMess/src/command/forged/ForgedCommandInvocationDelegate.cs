/*
 * Encodes a call into message data and decodes the reply, using the signature stored under the
 * called method's name.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.param;
using net.zalvevex.wellania.namedpipe.messaging.message;
using System;
using System.Reflection;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{

	public class ForgedCommandInvocationDelegate
	{
		public ForgedCommand ForgedCommand { get; private set; }

		public ForgedCommandInvocationDelegate(ForgedCommand forgedCommand)
		{
			this.ForgedCommand = forgedCommand;
		}

		public MessageData getInvokeMessageData(MethodInfo method, Object[] args)
		{
			MethodSignature msig = this.ForgedCommand.getMethod(method.Name);
			MessageDataBuilder messageData = new MessageDataBuilder();

			//Add method name
			messageData.putString(ForgedCommand.METHOD_NAME_KEY, method.Name);

			//Add method parameters
			MethodSignaturePart[] msigParams = msig.getParameters();
			// Arguments are matched to signature parts by position, so args needs at least as many
			// entries as the signature has parts.
			for (int i = 0; i < msigParams.Length; ++i)
			{
				msigParams[i].addToData(args[i], messageData);
			}

			return messageData.build();
		}

		public Object parseReturnedMessageData(MethodInfo method, MessageData returned)
		{
			MethodSignature msig = this.ForgedCommand.getMethod(method.Name);

			// Void methods have no return part, so the call yields null.
			if (msig.getReturnType() == null)
			{
				return null;
			}

			return msig.getReturnType().retrieveFromData(returned);
		}

		public MessageData getCreateMessageData()
		{
            return MessageData.Empty;
		}
	}

}
