/*
 * Holds one attribute of an entity as read from an XML Attribute element: its key, current value,
 * question, prompt and type text, each taken from a child element.
 */
using System;
using System.Xml.Serialization;

namespace Remote_Property_Editor.Datamodel.Xml
{
    [XmlType("Attribute")]
    public class PropertyEditorXMLAttribute
    {

        [XmlElement("Key")]
        public string attributeKey;

        [XmlElement("Value")]
        public string attributeValue;

        [XmlElement("Question")]
        public string question;

        [XmlElement("Prompt")]
        public string prompt;

        [XmlElement("Type")]
        public string attributeProxyType;

    }

}
