/*
 * Array grouping for complex element types. Each element is written by the element type under a
 * numbered name, and the elements are read back into an array of the element class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.util;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public class ComplexArrayMethodSignaturePartType : AbstractArrayMethodSignaturePartType
    {
        public override void addToData(string name, Object arg, MessageDataBuilder data)
        {
            var itemArray = (Array) arg;
            var itemArraySize = itemArray.Length;
            // Elements are written in index order. With name "p", the field "x" of the first item
            // lands under "p0x".
            for (var i = 0; i < itemArraySize; i++)
            {
                var item = itemArray.GetValue(i);
                getType().addToData(getName(name, i), item, data);
            }
        }

        public override Object retrieveFromData(string name, MessageData data)
        {
            IList<Object> objects = new List<Object>();
            var i = 0;
            var itemName = getName(name, i);
            // Reading continues until the element type reports no data at the next index.
            while (getType().isDataPresent(itemName, data))
            {
                var item = getType().retrieveFromData(itemName, data);
                objects.Add(item);
                i++;
                itemName = getName(name, i);
            }

            return toArray(objects);
        }

        protected Object toArray(IList<Object> list)
        {
            // Array.CreateInstance produces an array typed to the element class rather than
            // object[], so the result can be assigned to a field of that array type.
            var result = Array.CreateInstance(getType().getMethodSignaturePartTypeClass(), list.Count);
            for (var i = 0; i < list.Count; i++)
            {
                result.SetValue(list[i], i);
            }

            return result;
        }
    }
}
