/*
 * Maps a Category XML element: its Name child, plus every repeated Entity child collected into a
 * list that starts empty.
 */
namespace Remote_Property_Editor.Datamodel.Xml
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlType("Category")]
    public class PropertyEditorXMLCategory
    {

        [XmlElement("Name")]
        public string categoryName;

        [XmlElement("Entity")]
        public List<PropertyEditorXMLEntity> entities = new List<PropertyEditorXMLEntity>();

    }

}
