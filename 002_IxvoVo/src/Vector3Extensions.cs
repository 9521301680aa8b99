/*
 * Formats a Vector3 with three decimals per component, e.g. "(1.000, 2.500, -0.125)".
 */
using UnityEngine;

public static class Vector3Extensions
{
    public static string ToPreciseString(this Vector3 vector)
    {
        return string.Format("({0:0.000}, {1:0.000}, {2:0.000})", vector.x, vector.y, vector.z);
    }
}
