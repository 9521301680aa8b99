/*
 * Forwards property value changes from the editor's data model to the remote side as commands sent
 * through one invoker. The invoker is bound to the connection's message service when this object
 * is constructed, so the connection must already be connected.
 */
namespace Remote_Property_Editor.Messaging
{
    using System;
    using System.Collections.Generic;
    using Datamodel;
    using Messaging.Invoker;

    public class PropertyValueChangedHandler : PropertyValueChangeListener
    {

        private PropertyEditorConnection connection;
        private PropertyValueChangeCommandInvoker invoker;

        public PropertyValueChangedHandler(PropertyEditorConnection connection)
        {
            this.connection = connection;
            this.invoker = new PropertyValueChangeCommandInvoker(connection.getMessageService());
        }

        public void propertyValueChanged(String attributeKey, String newValue, List<long> entityIds)
        {
            // Reorders the arguments to match updatePropertyValue, which takes ids first.
            invoker.updatePropertyValue(entityIds, attributeKey, newValue);
        }

    }

}
