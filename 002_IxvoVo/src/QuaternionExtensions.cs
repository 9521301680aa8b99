using UnityEngine;

public static class QuaternionExtensions
{
    // Angles in radians: yaw about y, pitch about x, in the engine's z-x-y Euler order.
    public static float Yaw(this Quaternion q)
    {
        return Mathf.Atan2(2f * (q.w * q.y + q.x * q.z), 1f - 2f * (q.x * q.x + q.y * q.y));
    }

    public static float Pitch(this Quaternion q)
    {
        return Mathf.Asin(Mathf.Clamp(2f * (q.w * q.x - q.y * q.z), -1f, 1f));
    }
}
