/*
 * Carries short values and short arrays in message data as int entries, widening them on write and
 * narrowing them on read.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{

	using MessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
	using MessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;

	public class ShortTypeMarshaller : AbstractPrimitiveTypeMarshaller
	{
		public ShortTypeMarshaller() : base()
		{
		}

		public override void marshal(string name, object arg, MessageDataBuilder data)
		{
			// Unboxes a short, then widens it implicitly for putInt.
			data.putInt(name, (short)arg);
		}
		public override void marshalArray(string name, object arg, MessageDataBuilder data)
		{
			short[] shortArray = (short[])arg;
			int[] intArray = new int[shortArray.Length];
			for (int i = 0; i < shortArray.Length; i++)
			{
				// Each element widens without loss, so the int array has the same length and
				// values.
				intArray[i] = shortArray[i];
			}
			data.putIntArray(name, intArray);
		}
		public override object unmarshal(string name, MessageData data)
		{
			// Narrowing keeps the low 16 bits in an unchecked context; for example, a stored 40000
			// reads back as -25536.
			return (short)data.getInt(name);
		}
		public override object unmarshalArray(string name, MessageData data)
		{
			int[] intArray = data.getIntArray(name);
			short[] shortArray = new short[intArray.Length];
			for (int i = 0; i < intArray.Length; i++)
			{
				// Each element narrows the same way as a single value, so out-of-range ints wrap.
				shortArray[i] = (short)intArray[i];
			}
			return shortArray;
		}

		public override bool canMarshal(System.Type clazz)
		{
			return typeof(short).Equals(clazz) || typeof(short).Equals(clazz);
		}
		public override System.Type getPrimitiveClass()
		{
			return typeof(short);
		}

		public override bool isDataPresent(string name, MessageData data)
		{
			// Looks for an int entry because that is how shorts are stored.
			return data.containsInt(name);
		}
		public override bool isArrayDataPresent(string name, MessageData data)
		{
			return data.containsIntArray(name);
		}
	}

}
