/*
 * Writes a collection as numbered entries, one per item, under the name plus an index. Subclasses
 * supply the empty collection and the way to add an item to it.
 */
using System.Collections.Generic;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public abstract class AbstractCollectionMethodSignaturePartType : AbstractGroupingMethodSignaturePartType
    {
        public override void addToData(string name, object arg, MessageDataBuilder data)
        {
            // Items are numbered in enumeration order: for name "ids" the entries are "ids0",
            // "ids1" and so on. An arg that is not an ICollection fails the cast.
            var collection = (System.Collections.ICollection) arg;
            var i = 0;
            foreach (var item in collection)
            {
                getType().addToData(getName(name, i), item, data);
                i++;
            }
        }

        public override object retrieveFromData(string name, MessageData data)
        {
            var result = createNewCollection();
            var i = 0;
            var itemName = getName(name, i);
            // Reading stops at the first missing index, so an empty collection ends the loop at
            // once.
            while (getType().isDataPresent(itemName, data))
            {
                var o = getType().retrieveFromData(itemName, data);
                add(o, result);
                i++;
                itemName = getName(name, i);
            }

            return result;
        }

        protected abstract System.Collections.ICollection createNewCollection();

        protected abstract void add(object o, System.Collections.ICollection collection);
    }
}
