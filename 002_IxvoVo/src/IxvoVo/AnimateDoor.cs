/*
 * Turns a door about its local Y axis, between the rotation it had at Awake and that pose turned
 * by openAngle degrees. beginAnimate flips the target and either snaps to it or records a start,
 * after which Update interpolates each frame until it arrives.
 */
using UnityEngine;

namespace IxvoVo
{
    /// <summary>
    /// Swings a door about its local Y axis. Each beginAnimate toggles between closed and open;
    /// immediate jumps to the end pose.
    /// </summary>
    public class AnimateDoor : MonoBehaviour
    {
        public float openAngle = 90f;
        public float duration = 1f;

        private bool isOpen;
        private bool animating;
        private float startTime;
        private Quaternion closedRotation;
        private Quaternion fromRotation;

        private void Awake()
        {
            closedRotation = transform.localRotation;
        }

        public void beginAnimate(bool immediate)
        {
            isOpen = !isOpen;
            // Interpolation starts from the current rotation, so toggling mid-swing turns back
            // smoothly from where the door is.
            fromRotation = transform.localRotation;
            startTime = Time.time;
            animating = !immediate;
            if (immediate)
            {
                transform.localRotation = targetRotation();
            }
        }

        private Quaternion targetRotation()
        {
            return isOpen ? closedRotation * Quaternion.Euler(0, openAngle, 0) : closedRotation;
        }

        private void Update()
        {
            if (animating)
            {
                // A duration of 0 or less finishes in one frame. Example: duration 1 with 0.25 s
                // elapsed gives t = 0.25.
                float t = duration > 0 ? Mathf.Clamp01((Time.time - startTime) / duration) : 1f;
                transform.localRotation = Quaternion.Slerp(fromRotation, targetRotation(), t);
                animating = t < 1f;
            }
        }
    }
}
