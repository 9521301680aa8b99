/*
 * Reads and writes string values and string arrays in message data under a given name, and reports
 * whether such entries exist.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{

	using MessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
	using MessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;

	public class StringTypeMarshaller : AbstractPrimitiveTypeMarshaller
	{
		public StringTypeMarshaller() : base()
		{
		}

		public override void marshal(string name, object arg, MessageDataBuilder data)
		{
			// Casting null to string succeeds, so a null argument reaches putString unchanged.
			data.putString(name, (string)arg);
		}
		public override void marshalArray(string name, object arg, MessageDataBuilder data)
		{
			data.putStringArray(name, (string[])arg);
		}
		public override object unmarshal(string name, MessageData data)
		{
			return data.getString(name);
		}
		public override object unmarshalArray(string name, MessageData data)
		{
			return data.getStringArray(name);
		}

		public override bool canMarshal(System.Type clazz)
		{
			// Only an exact match on string counts.
			return typeof(string).Equals(clazz);
		}
		public override System.Type getPrimitiveClass()
		{
			// Used, for example, to build List<string> as the class of a list parameter.
			return typeof(string);
		}

		public override bool isDataPresent(string name, MessageData data)
		{
			return data.containsString(name);
		}
		public override bool isArrayDataPresent(string name, MessageData data)
		{
			return data.containsStringArray(name);
		}
	}

}
