/*
 * Toggles application window maximization when the event system reports a second consecutive click
 * on this element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace IxvoVo
{
    public class TitleBarDoubleClick : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.clickCount == 2)
            {
                ApplicationStateManager.Instance.ToggleMaximization();
            }
        }
    }
}
