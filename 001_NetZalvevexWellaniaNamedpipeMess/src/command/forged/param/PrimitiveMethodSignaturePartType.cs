/*
 * Closed set of nine primitive parameter types. Each is a singleton wrapping a marshaller that
 * reads and writes its values and arrays in message data and checks whether they are present. The
 * private constructor keeps the set fixed, and without an Equals override, equality is by
 * reference. Every method passes straight through to the wrapped marshaller.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{

	using MessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
	using MessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;

	public class PrimitiveMethodSignaturePartType : MethodSignaturePartType
	{
		public readonly static PrimitiveMethodSignaturePartType SHORT = new PrimitiveMethodSignaturePartType(new ShortTypeMarshaller());
		public readonly static PrimitiveMethodSignaturePartType INTEGER = new PrimitiveMethodSignaturePartType(new IntegerTypeMarshaller());
		public readonly static PrimitiveMethodSignaturePartType LONG = new PrimitiveMethodSignaturePartType(new LongTypeMarshaller());
		public readonly static PrimitiveMethodSignaturePartType FLOAT = new PrimitiveMethodSignaturePartType(new FloatTypeMarshaller());
		public readonly static PrimitiveMethodSignaturePartType DOUBLE = new PrimitiveMethodSignaturePartType(new DoubleTypeMarshaller());
		public readonly static PrimitiveMethodSignaturePartType BOOLEAN = new PrimitiveMethodSignaturePartType(new BooleanTypeMarshaller());
		public readonly static PrimitiveMethodSignaturePartType STRING = new PrimitiveMethodSignaturePartType(new StringTypeMarshaller());
		public readonly static PrimitiveMethodSignaturePartType CHAR = new PrimitiveMethodSignaturePartType(new CharTypeMarshaller());
		public readonly static PrimitiveMethodSignaturePartType BYTE = new PrimitiveMethodSignaturePartType(new ByteTypeMarshaller());

		/// <summary>
		/// Declared after the nine instances because static initialisation follows textual order;
		/// declared earlier, the list would hold nulls.
		/// </summary>
		public readonly static System.Collections.Generic.IList<PrimitiveMethodSignaturePartType> Values = new System.Collections.Generic.List<PrimitiveMethodSignaturePartType>()
		{
			SHORT, INTEGER, LONG, FLOAT, DOUBLE, BOOLEAN, STRING, CHAR, BYTE
		};

		private readonly PrimitiveTypeMarshaller methodSignaturePartTypeMarshaller;

		private PrimitiveMethodSignaturePartType(PrimitiveTypeMarshaller methodSignaturePartTypeMarshaller)
		{
			this.methodSignaturePartTypeMarshaller = methodSignaturePartTypeMarshaller;
		}

		/// <summary>
		/// The argument must be boxed as the marshaller's exact type; for example, INTEGER needs a
		/// boxed int.
		/// </summary>
		public void addToData(string name, object arg, MessageDataBuilder data)
		{
			methodSignaturePartTypeMarshaller.marshal(name, arg, data);
		}
		public void addArrayToData(string name, object arg, MessageDataBuilder data)
		{
			methodSignaturePartTypeMarshaller.marshalArray(name, arg, data);
		}
		public object retrieveFromData(string name, MessageData data)
		{
			return methodSignaturePartTypeMarshaller.unmarshal(name, data);
		}
		public object retrieveArrayFromData(string name, MessageData data)
		{
			return methodSignaturePartTypeMarshaller.unmarshalArray(name, data);
		}

		/// <summary>
		/// The marshaller matches the exact type only; for example, SHORT accepts typeof(short)
		/// alone.
		/// </summary>
		public bool isValidMethodSignaturePartTypeClass(System.Type clazz)
		{
			return methodSignaturePartTypeMarshaller.canMarshal(clazz);
		}
		public System.Type getMethodSignaturePartTypeClass()
		{
			return methodSignaturePartTypeMarshaller.getPrimitiveClass();
		}

		/// <summary>
		/// SHORT checks for an int entry because shorts are stored as ints, so a short and an int
		/// under one name cannot be told apart.
		/// </summary>
		public bool isDataPresent(string name, MessageData data)
		{
			return methodSignaturePartTypeMarshaller.isDataPresent(name, data);
		}
		public bool isArrayDataPresent(string name, MessageData data)
		{
			return methodSignaturePartTypeMarshaller.isArrayDataPresent(name, data);
		}
	}

}
