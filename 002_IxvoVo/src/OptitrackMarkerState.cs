using UnityEngine;

/// <summary>
/// A marker position paired with a size; as a struct, it is copied on assignment.
/// </summary>
public struct OptitrackMarkerState
{
    public Vector3 Position;
    public float Size;
}
