/*
 * Grouping type for List<T> parameters, where T is the class of the element type set through
 * setType. The base collection type calls createNewCollection and add to fill the list.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{

	using MessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;

	public class ListMethodSignaturePartType : AbstractCollectionMethodSignaturePartType
	{
		public ListMethodSignaturePartType() : base()
		{
		}

		protected override System.Collections.ICollection createNewCollection()
		{
			// Built by reflection from the element class. For example, an INTEGER element gives an
			// empty List<int>.
			return (System.Collections.ICollection)System.Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(new System.Type[]{getType().getMethodSignaturePartTypeClass()}));
		}
		protected override void add(object o, System.Collections.ICollection collection)
		{
			((System.Collections.IList)collection).Add(o);
		}

		public override System.Type getMethodSignaturePartTypeClass()
		{
			return typeof(System.Collections.Generic.List<>).MakeGenericType(new System.Type[]{getType().getMethodSignaturePartTypeClass()});
		}
	}

}
