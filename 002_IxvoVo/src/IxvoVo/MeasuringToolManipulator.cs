/*
 * Contract that a measuring tool uses to read cancel input, trigger haptic feedback and receive
 * the latest raycast hit.
 */
using UnityEngine;

namespace IxvoVo
{
    public interface MeasuringToolManipulator
    {
        bool isCancelClicked();
        void triggerHapticFeedback();
        void setIntersectionHit(RaycastHit hit);
    }
}
