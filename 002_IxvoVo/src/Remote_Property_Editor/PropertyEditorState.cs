/*
 * Process-wide shared state for the property editor, reached through getInstance. It holds the
 * parsed properties and finishes trees, their raw XML strings, and two listener lists. Incoming
 * tree updates store their values here and then call fireDataModelChanged. Value edits go out
 * through firePropertyValueChanged to each registered value-change listener.
 */
using System;
using System.Collections.Generic;
using Remote_Property_Editor.Datamodel.Xml;

namespace Remote_Property_Editor
{
    public class PropertyEditorState
    {

        /// <summary>
        /// Created lazily by getInstance and cleared by reset.
        /// </summary>
        private static PropertyEditorState instance ;

        private PropertyEditorXMLTree propertiesTree;
        private PropertyEditorXMLTree finishesTree;
        private String propertiesString;
        private String finishesString;

        private List<DataModelListener> dataModelListeners = new List<DataModelListener>();
        private List<Remote_Property_Editor.Datamodel.PropertyValueChangeListener> propertyValueChangedListeners = new List<Remote_Property_Editor.Datamodel.PropertyValueChangeListener>();

        private PropertyEditorState()
        {

        }

        /// <summary>
        /// Creates the instance on the first call. After reset, the next call builds a fresh
        /// instance with empty trees, strings and listener lists.
        /// </summary>
        public static PropertyEditorState getInstance()
        {
            if (instance == null)
            {
                instance = new PropertyEditorState();
            }

            return instance;
        }

        /// <summary>
        /// Clears the two trees and drops the static reference. The strings and listeners stay on
        /// this old object, so any caller still holding it keeps seeing them, while getInstance
        /// hands out a new instance.
        /// </summary>
        public void reset()
        {
            this.propertiesTree = null;
            this.finishesTree = null;
            instance = null;
        }

        public void setPropertiesTree(PropertyEditorXMLTree tree)
        {
            this.propertiesTree = tree;
        }

        public PropertyEditorXMLTree getPropertiesTree()
        {
            return this.propertiesTree;
        }

        public void setFinishesTree(PropertyEditorXMLTree tree)
        {
            this.finishesTree = tree;
        }

        public PropertyEditorXMLTree getFinishesTree()
        {
            return this.finishesTree;
        }

        public void setPropertiesString(String newString)
        {
            this.propertiesString = newString;
        }

        public String getPropertiesString()
        {
            return this.propertiesString;
        }

        public void setFinishesString(String newString)
        {
            this.finishesString = newString;
        }

        public String getFinishesString()
        {
            return this.finishesString;
        }


        public void addDataModelListener(DataModelListener listener)
        {
            this.dataModelListeners.Add(listener);
        }

        public void removeDataModelListener(DataModelListener listener)
        {
            this.dataModelListeners.Remove(listener);
        }

        /// <summary>
        /// Calls listeners in registration order. A listener added twice is called twice, and
        /// Remove takes out only its first occurrence. A listener that adds or removes listeners
        /// during this loop makes the foreach throw InvalidOperationException.
        /// </summary>
        public void fireDataModelChanged()
        {
            foreach (DataModelListener dataModelListener in dataModelListeners)
            {
                dataModelListener.dataModelChanged();
            }
        }

        public void addPropertyValueChangedListener(Remote_Property_Editor.Datamodel.PropertyValueChangeListener listener)
        {
            this.propertyValueChangedListeners.Add(listener);
        }

        public void removePropertyValueChangedListener(Remote_Property_Editor.Datamodel.PropertyValueChangeListener listener)
        {
            this.propertyValueChangedListeners.Remove(listener);
        }

        /// <summary>
        /// Every listener receives the same entityIds list, so changes one listener makes to that
        /// list are seen by the listeners called after it.
        /// </summary>
        public void firePropertyValueChanged(String attributeKey, String newValue, List<long> entityIds)
        {
            foreach (Remote_Property_Editor.Datamodel.PropertyValueChangeListener propertiesValueChangedListener in propertyValueChangedListeners)
            {
                propertiesValueChangedListener.propertyValueChanged(attributeKey, newValue, entityIds);
            }
        }

    }

}
