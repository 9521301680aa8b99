/*
 * Reads and writes float values and float arrays in message data under a given name, and reports
 * whether such entries exist.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{

	using MessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
	using MessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;

	public class FloatTypeMarshaller : AbstractPrimitiveTypeMarshaller
	{
		public FloatTypeMarshaller() : base()
		{
		}

		public override void marshal(string name, object arg, MessageDataBuilder data)
		{
			// Unboxing requires a boxed float exactly; a boxed double or int here throws
			// InvalidCastException.
			data.putFloat(name, (float)arg);
		}
		public override void marshalArray(string name, object arg, MessageDataBuilder data)
		{
			data.putFloatArray(name, (float[])arg);
		}
		public override object unmarshal(string name, MessageData data)
		{
			return data.getFloat(name);
		}
		public override object unmarshalArray(string name, MessageData data)
		{
			return data.getFloatArray(name);
		}

		public override bool canMarshal(System.Type clazz)
		{
			// Only an exact type match counts, so float? and double are rejected.
			return typeof(float).Equals(clazz);
		}
		public override System.Type getPrimitiveClass()
		{
			// Used, for example, to build List<float> as the class of a list parameter.
			return typeof(float);
		}

		public override bool isDataPresent(string name, MessageData data)
		{
			return data.containsFloat(name);
		}
		public override bool isArrayDataPresent(string name, MessageData data)
		{
			return data.containsFloatArray(name);
		}
	}

}
