/*
 * Maps an EntityAttributePair element, pairing one numeric entity id with the single Attribute
 * element that belongs to it.
 */
namespace Remote_Property_Editor.Datamodel.Xml
{
    using System;
    using System.Xml.Serialization;

    [XmlType("EntityAttributePair")]
    public class PropertyEditorXMLEntityAttributePair
    {

        [XmlElement("EntityID")]
        public long entityId;

        [XmlElement("Attribute")]
        public PropertyEditorXMLAttribute attribute;

    }

}
