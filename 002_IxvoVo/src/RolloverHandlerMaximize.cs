/*
 * Extends the rollover swap for a maximize button: while the window is maximized it uses the
 * restore sprites instead of the base ones.
 */
using UnityEngine;
using IxvoVo;

public class RolloverHandlerMaximize : RolloverHandler
{
    public Sprite NormalSpriteRestore;
    public Sprite RolloverSpriteRestore;

    public override void OnPointerEnter()
    {
        if( ApplicationStateManager.Instance.WindowState == ApplicationStateManager.WindowStateType.Maximized)
        {
            ImageToSwap.sprite = RolloverSpriteRestore;
        }
        else
        {
            base.OnPointerEnter();
        }
    }
    public override void OnPointerExit()
    {
        if (ApplicationStateManager.Instance.WindowState == ApplicationStateManager.WindowStateType.Maximized)
        {
            ImageToSwap.sprite = NormalSpriteRestore;
        }
        else
        {
            base.OnPointerExit();
        }
    }

    public void UpdateButtonState()
    {
        // Re-applies the rollover sprite for the current window state, for example after the
        // window is maximized or restored while the pointer is still over the button.
        OnPointerEnter();
    }
}
