/*
 * Reads and writes long values and long arrays in message data under a given name, and reports
 * whether such entries exist.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{

	using MessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
	using MessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;

	public class LongTypeMarshaller : AbstractPrimitiveTypeMarshaller
	{
		public LongTypeMarshaller() : base()
		{
		}

		public override void marshal(string name, object arg, MessageDataBuilder data)
		{
			// Unboxing requires a boxed long exactly; a boxed int here throws InvalidCastException
			// even though int widens to long.
			data.putLong(name, (long)arg);
		}
		public override void marshalArray(string name, object arg, MessageDataBuilder data)
		{
			data.putLongArray(name, (long[])arg);
		}
		public override object unmarshal(string name, MessageData data)
		{
			return data.getLong(name);
		}
		public override object unmarshalArray(string name, MessageData data)
		{
			return data.getLongArray(name);
		}

		public override bool canMarshal(System.Type clazz)
		{
			// Only an exact match on long counts, so int and long? are rejected.
			return typeof(long).Equals(clazz) || typeof(long).Equals(clazz);
		}
		public override System.Type getPrimitiveClass()
		{
			// Used, for example, to build List<long> as the class of a list parameter.
			return typeof(long);
		}

		public override bool isDataPresent(string name, MessageData data)
		{
			return data.containsLong(name);
		}
		public override bool isArrayDataPresent(string name, MessageData data)
		{
			return data.containsLongArray(name);
		}
	}

}
