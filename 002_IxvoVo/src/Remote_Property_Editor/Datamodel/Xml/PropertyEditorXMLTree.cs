/*
 * Root of the XML document: a Tree element with no namespace, whose repeated Category children
 * fill the categories list.
 */
namespace Remote_Property_Editor.Datamodel.Xml
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot("Tree", Namespace = "", IsNullable = false)]
    public class PropertyEditorXMLTree
    {
        [XmlElement("Category")]
        public List<PropertyEditorXMLCategory> categories = new List<PropertyEditorXMLCategory>();
    }

}
