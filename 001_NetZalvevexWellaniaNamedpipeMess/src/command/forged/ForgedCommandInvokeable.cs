/*
 * Runs an incoming forged call on a local target object. It reads the method name and decodes the
 * arguments using the stored signature. It then calls the method by reflection and encodes any
 * return value.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.param;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{

	public class ForgedCommandInvokeable : AbstractCommandInvokeable
	{
		private ForgedCommand forgedCommand;
		private Object target;

		public ForgedCommandInvokeable(ForgedCommand forgedCommand, Object target)
		{
			this.forgedCommand = forgedCommand;
			this.target = target;
		}

		public override void invoke(MessageData argsData, out MessageData returnedData)
		{
			String methodName = argsData.getString(ForgedCommand.METHOD_NAME_KEY);
			MethodSignature msig = forgedCommand.getMethod(methodName);
			// This is also reached when the method lacks the ForgedCommandMethod attribute, since
			// only attributed methods are in the signature.
			if (msig == null)
			{
				throw new InvalidOperationException("Unknown method " + methodName + " invoked. Did you forget to annotate an invokable method with @ForgedCommandInvokeableMethod?");
			}

			MethodSignaturePart[] msigParams = msig.getParameters();
			Type[] paramTypes = new Type[msigParams.Length];
			Object[] args = new Object[msigParams.Length];

			int i = 0;
			foreach (MethodSignaturePart part in msigParams)
			{
				// Parameter types are rebuilt from the signature so that GetMethod picks the exact
				// method by both name and types.
				paramTypes[i] = part.getMethodSignaturePartType().getMethodSignaturePartTypeClass();
				args[i] = part.retrieveFromData(argsData);
				++i;
			}

			Object returned = target.GetType().GetMethod(methodName, paramTypes).Invoke(target, args);

			MessageDataBuilder returnedBuilder = new MessageDataBuilder();
			// A null result, which includes every void method, leaves the reply empty.
			if (returned != null)
			{
				msig.getReturnType().addToData(returned, returnedBuilder);
			}

			returnedData = returnedBuilder.build();
		}

		public override String getType()
		{
			return forgedCommand.Name;
		}
	}

}
