using System;
using UnityEngine;

/// <summary>
/// Caches two transforms' positions and rotations, and reports when either one has moved at least
/// 0.05 units or turned at least 3 degrees.
/// </summary>
public class CachedTransformPair
{
    private static readonly float POS_EPSILON = 0.05f;
    private static readonly float ANGLE_EPSILON = 3.0f;

    private Vector3 firstPosition;
    private Vector3 secondPosition;
    private Quaternion firstRotation;
    private Quaternion secondRotation;

    /// <summary>
    /// Constructs a CachedTransformPair object holding and storing the positions and rotations of 2 transforms.
    /// </summary>
    /// <param name="first">The first transform.</param>
    /// <param name="second">The second transform.</param>
    public CachedTransformPair(Transform first, Transform second)
    {
        firstPosition = first.position;
        secondPosition = second.position;
        firstRotation = first.rotation;
        secondRotation = second.rotation;
    }

    /// <summary>
    /// Checks to see if any position or rotation of the given transforms differ from this Cached object.
    /// </summary>
    /// <param name="first">The first transform.</param>
    /// <param name="second">The second transform.</param>
    /// <returns>True if one of the transforms are outside of the threshold from last checked position / rotation. Else returns false.</returns>
    public Boolean ShouldUpdate(Transform first, Transform second)
    {
        // The cache is refreshed only when the check returns true, so small drifts add up until
        // they cross a threshold. For example, five moves of 0.01 units each total 0.05 and
        // trigger on the fifth.
        Vector3 firstDeltaPosition = first.position - firstPosition;
        Vector3 secondDeltaPosition = second.position - secondPosition;
        float firstDeltaRotation = Quaternion.Angle(first.rotation, firstRotation);
        float secondDeltaRotation = Quaternion.Angle(second.rotation, secondRotation);
        if (firstDeltaPosition.magnitude < POS_EPSILON && secondDeltaPosition.magnitude < POS_EPSILON && firstDeltaRotation < ANGLE_EPSILON && secondDeltaRotation < ANGLE_EPSILON)
        {
            return false;
        }
        firstPosition = first.position;
        secondPosition = second.position;
        firstRotation = first.rotation;
        secondRotation = second.rotation;
        return true;
    }
}
