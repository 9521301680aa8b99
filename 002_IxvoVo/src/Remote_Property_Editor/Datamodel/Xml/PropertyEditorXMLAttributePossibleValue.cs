/*
 * Maps one PossibleValue XML element to its description, prompt and value strings, each read from
 * its own child element.
 */
namespace Remote_Property_Editor.Datamodel.Xml
{
    using System.Xml.Serialization;

    [XmlType("PossibleValue")]
    public class PropertyEditorXMLAttributePossibleValue
    {
        [XmlElement("Description")]
        public string description;

        [XmlElement("Prompt")]
        public string prompt;

        [XmlElement("Value")]
        public string value;

    }

}
