using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ZENBEVIO.UI;

namespace IxvoVo {
// This goes on all active buttons, and when the mouse is over them, it changes the cursor
// For a specified Texture2d
   public class ChangeCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
      
      private Button button;
      private Toggle toggle;

      public void OnEnable() {
         button = GetComponent<Button>();
         toggle = GetComponent<Toggle>();
      }

      public void OnPointerEnter(PointerEventData eventData) {
         // A disabled or non-interactable button keeps the default cursor. The hotspot (15, 6) is
         // in pixels from the texture's top-left corner.
         if(button != null && button.interactable && button.gameObject.activeSelf && button.enabled){
            Cursor.SetCursor(DesktopUI.Instance.handCursor, new Vector2(15.0f, 6.0f), CursorMode.Auto);
            return;
         }

         // Toggles are not checked for interactable, so a locked toggle still shows the hand.
         if(toggle != null && toggle.gameObject.activeSelf && toggle.enabled){
            Cursor.SetCursor(DesktopUI.Instance.handCursor, new Vector2(15.0f, 6.0f), CursorMode.Auto);
         }
      }
      
      // the cursor texture has to be set this way, not sure why
      public void OnPointerExit(PointerEventData eventData) {
         // A null texture restores the system default cursor.
         Cursor.SetCursor(null, new Vector2(0.0f, 0.0f), CursorMode.Auto);
      }
   }
   
}
