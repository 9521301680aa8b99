/*
 * Handles an incoming command that carries two XML documents, PROPERTIES and FINISHES, and parses
 * each into a PropertyEditorXMLTree. Both trees and their raw strings are stored in the shared
 * PropertyEditorState instance. Data-model listeners are then notified, and an empty reply is
 * returned.
 */
namespace Remote_Property_Editor.Messaging.Invokeable
{
    using System;
    using System.IO;
    using System.Xml;
    using Datamodel.Xml;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;
    using System.Xml.Serialization;

    public class UpdatePropertyEditorTreeCommandInvokeable : AbstractCommandInvokeable
    {

        /// <summary>
        /// Command type name for this handler; MessageFactory compares incoming type names against
        /// this value.
        /// </summary>
        public static readonly string TYPE = "Update Property Editor Tree";

        public override string getType()
        {
            return TYPE;
        }

        public override void invoke(MessageData args, out MessageData returned)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PropertyEditorXMLTree));
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // DTDs are skipped and no resolver is set, so parsing does not fetch any external
            // entities.
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            readerSettings.XmlResolver = null;

            String propertiesString = args.getString("PROPERTIES");
            String finishesString = args.getString("FINISHES");

            // Both documents are parsed before any state changes, so a malformed document throws
            // here and the previously stored trees stay as they were.
            PropertyEditorXMLTree properties = (PropertyEditorXMLTree)serializer.Deserialize(XmlReader.Create(new StringReader(propertiesString), readerSettings));
            PropertyEditorXMLTree finishes = (PropertyEditorXMLTree)serializer.Deserialize(XmlReader.Create(new StringReader(finishesString), readerSettings));

            PropertyEditorState.getInstance().setPropertiesTree(properties);
            PropertyEditorState.getInstance().setFinishesTree(finishes);
            PropertyEditorState.getInstance().setPropertiesString(propertiesString);
            PropertyEditorState.getInstance().setFinishesString(finishesString);
            // Listeners are called only after all four values are stored, so each one reads the
            // new trees and strings together.
            PropertyEditorState.getInstance().fireDataModelChanged();

            returned = MessageData.Empty;

        }

    }

}
