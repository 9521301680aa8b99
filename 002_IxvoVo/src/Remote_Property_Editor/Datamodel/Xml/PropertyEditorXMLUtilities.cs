/*
 * Static helpers that read the first attribute pair of an entity and return either its prompt or
 * its type text.
 */
using System;
using System.Linq;

namespace Remote_Property_Editor.Datamodel.Xml
{
    public class PropertyEditorXMLUtilities
    {

        public static String getAttributePromptFromEntity(PropertyEditorXMLEntity entity)
        {
            // First() throws when the entity has no attribute pairs, and a null attribute in the
            // first pair also throws.
            return entity.entityAttributePairs.Select(pair => pair.attribute.prompt).First();
        }

        public static String getAttributeProxyTypeFromEntity(PropertyEditorXMLEntity entity)
        {
            // Unlike the prompt helper, this returns null for an entity with no pairs, because the
            // loop body never runs; otherwise it takes the first pair's type and breaks.
            String proxyType = null;
            foreach (PropertyEditorXMLEntityAttributePair pair in entity.entityAttributePairs)
            {
                proxyType = pair.attribute.attributeProxyType;
                break;
            }
            return proxyType;
        }

    }

}
