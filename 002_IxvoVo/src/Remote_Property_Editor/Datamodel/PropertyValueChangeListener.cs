/*
 * Callback interface that reports a property key's new string value for a list of entity ids.
 */
namespace Remote_Property_Editor.Datamodel
{
    using System;
    using System.Collections.Generic;

    public interface PropertyValueChangeListener
    {
        void propertyValueChanged(String attributeKey, String newValue, List<long> entityIds);
    }
}
