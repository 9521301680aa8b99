/*
 * Reads and writes int values and int arrays in message data under a given name, and reports
 * whether such entries exist.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{

	using MessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
	using MessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;

	public class IntegerTypeMarshaller : AbstractPrimitiveTypeMarshaller
	{
		public IntegerTypeMarshaller() : base()
		{
		}

		public override void marshal(string name, object arg, MessageDataBuilder data)
		{
			// Unboxing requires a boxed int exactly; a boxed short or long here throws
			// InvalidCastException.
			data.putInt(name, (int)arg);
		}
		public override void marshalArray(string name, object arg, MessageDataBuilder data)
		{
			data.putIntArray(name, (int[])arg);
		}
		public override object unmarshal(string name, MessageData data)
		{
			return data.getInt(name);
		}
		public override object unmarshalArray(string name, MessageData data)
		{
			return data.getIntArray(name);
		}

		public override bool canMarshal(System.Type clazz)
		{
			// Only an exact match on int counts, so long and int? are rejected.
			return typeof(int).Equals(clazz) || typeof(int).Equals(clazz);
		}
		public override System.Type getPrimitiveClass()
		{
			// Used, for example, to build List<int> as the class of a list parameter.
			return typeof(int);
		}

		public override bool isDataPresent(string name, MessageData data)
		{
			return data.containsInt(name);
		}
		public override bool isArrayDataPresent(string name, MessageData data)
		{
			return data.containsIntArray(name);
		}
	}

}
