/*
 * Delegate for an action on an InteractiveObject; triggerEnabled is true when a caller invoking
 * through this delegate omits it.
 */
namespace IxvoVo
{
    public delegate void InteractiveObjectActionEvent(InteractiveObject interactiveObject, bool triggerEnabled = true);
}
