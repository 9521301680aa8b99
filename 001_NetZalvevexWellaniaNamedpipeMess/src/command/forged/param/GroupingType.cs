/*
 * Closed set of three grouping kinds: lists, primitive arrays and complex arrays. Each kind hands
 * its validity checks and the creation of its grouping type to its own factory.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{

	public class GroupingType
	{
		public static readonly GroupingType LIST = new GroupingType(new ListTypeFactory());
		public static readonly GroupingType PRIMITIVE_ARRAY = new GroupingType(new PrimitiveArrayTypeFactory());
		public static readonly GroupingType COMPLEX_ARRAY = new GroupingType(new ComplexArrayTypeFactory());

		/// <summary>
		/// Declared after the three instances because static initialisation follows textual order;
		/// declared earlier, the list would hold nulls.
		/// </summary>
		public static readonly System.Collections.Generic.IList<GroupingType> Values = new System.Collections.Generic.List<GroupingType>()
		{
			LIST, PRIMITIVE_ARRAY, COMPLEX_ARRAY
		};

		private readonly GroupingTypeFactory factory;

		private GroupingType(GroupingTypeFactory factory)
		{
			this.factory = factory;
		}

		public bool isValidGroupingClass(System.Type clazz, MethodSignaturePartType genericType)
		{
			return factory.isValidGroupingClass(clazz, genericType);
		}

		public GroupingMethodSignaturePartType createNewGrouping(MethodSignaturePartType genericType)
		{
			return factory.createNewGrouping(genericType);
		}
	}

}
