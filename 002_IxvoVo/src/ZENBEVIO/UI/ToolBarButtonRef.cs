/*
 * Unity component that holds a toolbar Button reference for other code in the same assembly to
 * read or set.
 */
namespace ZENBEVIO.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    class ToolBarButtonRef : MonoBehaviour
    {
        internal Button ToolBarButton { get; set; }
    }
}
