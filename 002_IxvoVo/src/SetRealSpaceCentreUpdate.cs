using System;
using UnityEngine;

/// <summary>
/// Update values: a timestamp, a location hash, an experience code, a position offset and a yaw
/// rotation.
/// </summary>
public struct SetRealSpaceCentreUpdate 
{
    public Int64 timestamp;
    public Int64 locationHash;
    public Int32 experienceCode;
    public Vector3 positionOffset;
    public float yawRotation;
}
