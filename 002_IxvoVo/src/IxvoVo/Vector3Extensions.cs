/*
 * Vector3 extension methods: per-axis tolerance equality, as in MathUtilities.EpsilonEquals, and a
 * test for a non-zero vector lying flat in the XZ plane.
 */
using UnityEngine;

namespace IxvoVo
{
    public static class Vector3Extensions
    {

        public static bool EpsilonEquals(this Vector3 v, Vector3 other, float tolerance = MathUtilities.NORMAL_FLOAT_TOLERANCE)
        {
            if (Mathf.Abs(v.x - other.x) < tolerance && Mathf.Abs(v.y - other.y) < tolerance && Mathf.Abs(v.z - other.z) < tolerance)
            {
                return true;
            }
            return false;
        }

        public static bool isVectorInXZPlane(this Vector3 v)
        {
            bool isInXZPlane = false;
            // Flat means |y| < 0.01 and x or z above 0.01. For example, (0.5, 0.005, 0) passes,
            // while (0.005, 0, 0.005) fails as near zero.
            if (Mathf.Abs(v.y) < 0.01f)
            {
                if (Mathf.Abs(v.x) > 0.01f || Mathf.Abs(v.z) > 0.01f)
                {
                    isInXZPlane = true;
                }

            }
            return isInXZPlane;
        }
    }
}
