using UnityEngine;

using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

[RequireComponent(typeof(Animator))]
public class IKControl : MonoBehaviour
{    
    public Vector3 rightHandTargetPosition;
    public Quaternion rightHandTargetRotation;

    public Vector3 leftHandTargetPosition;
    public Quaternion leftHandTargetRotation;

    public Vector3 lookTarget;

    private static readonly Vector3 LeftHandOffsetVector = new Vector3(0.0f, -0.023f, -0.17f);
    private static readonly Quaternion LeftHandOffsetRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);

    private static readonly Vector3 RightHandOffsetVector = new Vector3(0.0f, -0.023f, -0.17f);
    private static readonly Quaternion RightHandOffsetRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);

    private Animator animator;

    /// <summary>
    /// This field hides MonoBehaviour.enabled, so it only gates the IK posing and never stops Unity
    /// callbacks on this component.
    /// </summary>
    private bool enabled = false;

    void Start()
    {
        animator = GetComponent<Animator>();

        // IK starts off until SetEnabled(true) is called, even if the field was set earlier.
        enabled = false;
    }

    /// <summary>
    /// Sets whether the IKControl should be enabled or disabled
    /// </summary>
    /// <param name="enabled"></param>
    public void SetEnabled(bool enabled)
    {
        this.enabled = enabled;
    }

    /// <summary>
    /// Applies IK animations overtop of regular Animator skeleton animations.
    /// </summary>
    /// <remarks>
    /// This method is only exposed by Unity and not via pure inheritance, which is the reason for the
    /// disregard of the MONO convention for naming methods.
    /// </remarks>
    void OnAnimatorIK(int layerIndex)
    {
        // Weights of 1 fully override the animated pose, so targets must be set before enabling or
        // the hands snap to zero vectors.
        if (enabled)
        {
            // Set the look target position
            animator.SetLookAtWeight(1);
            animator.SetLookAtPosition(lookTarget);

            // Enable for right hand
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1);
            animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 1);
            // The offset is added in world space and does not rotate with the hand target.
            animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandTargetPosition + RightHandOffsetVector);
            // The offset rotation is identity, so the target rotation passes through unchanged.
            animator.SetIKRotation(AvatarIKGoal.RightHand, rightHandTargetRotation * RightHandOffsetRotation);

            // Enable for left hand
            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1);
            animator.SetIKPosition(AvatarIKGoal.LeftHand, leftHandTargetPosition + LeftHandOffsetVector);
            animator.SetIKRotation(AvatarIKGoal.LeftHand, leftHandTargetRotation * LeftHandOffsetRotation);
        }
        else
        {
            // Disable all IK
            animator.SetLookAtWeight(0);
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0);
            animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0);
            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0);
        }
    }
}
