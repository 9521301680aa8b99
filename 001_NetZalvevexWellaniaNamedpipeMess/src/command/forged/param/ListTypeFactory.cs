/*
 * Recognises closed List<T> types and wraps a given element type in a list grouping.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{

	public class ListTypeFactory : AbstractCollectionTypeFactory
	{
		public override bool isValidGroupingClass(System.Type clazz, MethodSignaturePartType genericType)
		{
			// The element type is not checked here; IList<T> and int[] both return false.
			return clazz.IsGenericType && clazz.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>);
		}

		public override GroupingMethodSignaturePartType createNewGrouping(MethodSignaturePartType genericType)
		{
			ListMethodSignaturePartType listMethodSignaturePartType = new ListMethodSignaturePartType();
			listMethodSignaturePartType.setType(genericType);
			return listMethodSignaturePartType;
		}
	}

}
