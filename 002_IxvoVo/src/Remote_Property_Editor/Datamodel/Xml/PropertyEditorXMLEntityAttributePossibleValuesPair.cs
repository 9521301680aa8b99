/*
 * Maps an EntityPossibleValuesPair element, pairing one numeric entity id with all of its repeated
 * PossibleValue children, which are gathered into a list that starts empty.
 */
namespace Remote_Property_Editor.Datamodel.Xml
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlType("EntityPossibleValuesPair")]
    public class PropertyEditorXMLEntityAttributePossibleValuesPair
    {

        [XmlElement("EntityID")]
        public long entityId;

        [XmlElement("PossibleValue")]
        public List<PropertyEditorXMLAttributePossibleValue> possibleValues = new List<PropertyEditorXMLAttributePossibleValue>();

    }

}
