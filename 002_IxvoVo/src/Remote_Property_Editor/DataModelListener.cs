/*
 * Callback interface with a single no-argument data-model-changed notification.
 */
namespace Remote_Property_Editor
{
    public interface DataModelListener
    {
        void dataModelChanged();
    }
}
