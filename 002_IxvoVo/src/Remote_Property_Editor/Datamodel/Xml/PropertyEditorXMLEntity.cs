/*
 * Maps an Entity XML element. The repeated EntityID, EntityAttributePair and
 * EntityPossibleValuesPair children each fill their own list. Every list starts empty, so an
 * entity with none of those children gives empty lists rather than null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Remote_Property_Editor.Datamodel.Xml
{
    [XmlType("Entity")]
    public class PropertyEditorXMLEntity
    {

        [XmlElement("EntityID")]
        public List<long> entityIds = new List<long>();

        [XmlElement("EntityAttributePair")]
        public List<PropertyEditorXMLEntityAttributePair> entityAttributePairs = new List<PropertyEditorXMLEntityAttributePair>();

        [XmlElement("EntityPossibleValuesPair")]
        public List<PropertyEditorXMLEntityAttributePossibleValuesPair> entityPossibleValuesPairs = new List<PropertyEditorXMLEntityAttributePossibleValuesPair>();

    }

}
