/*
 * Pairs a data key with its type code so the writer can emit the key=type list that the reader
 * uses to restore types.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.message.xml.io
{
    class XmlPrimitiveDataType
    {
        public string Key { get; private set; }
        public string Type { get; private set; }

        public XmlPrimitiveDataType(string key, string type)
        {
            Key = key;
            Type = type;
        }
    }
}
