/*
 * Contract for a hand controller. Callers query it for handedness, trigger and cancel input, its
 * GameObject and its CollidableController, and drive it with rumble, hand animation states and
 * raycast hits.
 */
using UnityEngine;

namespace IxvoVo
{
    public interface InteractivityController
    {
        bool isRightController();
        CollidableController getCollidableController();
        void Rumble();
        GameObject getThisDeviceGameObject();
        int getTriggerUp();
        bool getCancelClicked();
        int getTrigger();
        bool isDominantHand();
        void GoToHandAnimationState(HandControllerInput.HandAnimationState handAnimationState);
        void setIntersectionHit(RaycastHit hit);
    }
}
