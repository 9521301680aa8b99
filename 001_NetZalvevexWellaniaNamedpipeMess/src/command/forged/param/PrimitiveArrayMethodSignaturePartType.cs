/*
 * Grouping type for arrays of primitives. Presence checks, writes and reads all go to the element
 * type's array operations.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
	using MessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
	using MessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;

	public class PrimitiveArrayMethodSignaturePartType : AbstractArrayMethodSignaturePartType
	{
		public PrimitiveArrayMethodSignaturePartType() : base()
		{
		}

		public override bool isDataPresent(string name, MessageData data)
		{
			return ((PrimitiveMethodSignaturePartType)getType()).isArrayDataPresent(name, data);
		}
		public override void addToData(string name, object arg, MessageDataBuilder data)
		{
			((PrimitiveMethodSignaturePartType)getType()).addArrayToData(name, arg, data);
		}
		public override object retrieveFromData(string name, MessageData data)
		{
			return ((PrimitiveMethodSignaturePartType)getType()).retrieveArrayFromData(name, data);
		}
	}

}
