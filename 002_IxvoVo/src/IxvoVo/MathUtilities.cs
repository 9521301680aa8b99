/*
 * Vector geometry helpers: the distance from a point to a finite segment with the nearest point on
 * it, the closest points between two infinite lines, per-axis tolerance equality, and per-axis
 * min/max accumulation. Points are returned through ref parameters alongside the returned
 * distance.
 */
using System;
using UnityEngine;

namespace IxvoVo
{
    public class MathUtilities
    {
        public const float NORMAL_FLOAT_TOLERANCE = 0.001f;
        public const float NORMAL_DOUBLE_TOLERANCE = 0.00001f;

        /// <summary>
        /// Returns the distance from point to the segment and writes the nearest segment point to
        /// closestPoint. If start and end coincide, both directions normalise to zero and the
        /// result is the distance to endPoint.
        /// </summary>
        public static float calculateDistanceFromPointToLine(Vector3 point, Vector3 startPoint, Vector3 endPoint, ref Vector3 closestPoint)
        {
            Vector3 lineToProject = endPoint - startPoint;
            lineToProject.Normalize();
            Vector3 vectorToPoint = point - startPoint;
            vectorToPoint.Normalize();
            float dot = Vector3.Dot(lineToProject, vectorToPoint);
            // A negative dot means the point lies behind startPoint, so the start is nearest. For
            // segment (0,0,0)-(1,0,0) and point (-1,1,0), the dot is about -0.71 and the distance
            // is about 1.41.
            if (dot < 0)
            {
                closestPoint = startPoint;
                return Vector3.Distance(point, startPoint);
            }
            else
            {
                // The same test from the other end: a negative dot means the point lies beyond
                // endPoint.
                lineToProject = startPoint - endPoint;
                lineToProject.Normalize();
                Vector3 vectorToPoint2 = point - endPoint;
                vectorToPoint = vectorToPoint2;
                vectorToPoint.Normalize();
                dot = Vector3.Dot(lineToProject, vectorToPoint);
                if (dot < 0)
                {
                    closestPoint = endPoint;
                    return Vector3.Distance(point, endPoint);
                }
                else
                {
                    // Otherwise the point projects inside the segment, and the foot is endPoint
                    // plus the projection of the end-to-point vector. For point (0.5,2,0) on the
                    // segment above, the foot is (0.5,0,0) and the distance is 2.
                    Vector3 vectorOntoStartEndLine = Vector3.Project(vectorToPoint2, lineToProject);
                    Vector3 vectorFinal = endPoint + vectorOntoStartEndLine;
                    float shortestDistance = Vector3.Distance(vectorFinal, point);
                    closestPoint = vectorFinal;
                    return shortestDistance;
                }
            }
        }

        /// <summary>
        /// Cosine of the angle at startPoint between the direction to endPoint and the direction to
        /// point, or 0 when either vector has zero length.
        /// </summary>
        private static float calculateDotProduct(Vector3 startPoint, Vector3 endPoint, Vector3 point)
        {
            Vector3 lineToProject = endPoint - startPoint;
            lineToProject.Normalize();
            Vector3 vectorToPoint = point - startPoint;
            vectorToPoint.Normalize();
            return Vector3.Dot(lineToProject, vectorToPoint);
        }

        /// <summary>
        /// Compares each axis with a strict less-than, so a difference exactly equal to the
        /// threshold counts as unequal.
        /// </summary>
        public static bool EpsilonEquals(Vector3 v1, Vector3 v2, float threshold = NORMAL_FLOAT_TOLERANCE)
        {
            Vector3 difference = v1 - v2;
            if (Mathf.Abs(difference.x) < threshold && Mathf.Abs(difference.y) < threshold && Mathf.Abs(difference.z) < threshold)
            {
                return true;
            }
            return false;
        }

        internal static float calculateDistanceAndPointsBetweenLines(Vector3 p1A, Vector3 p1B, Vector3 p2A, Vector3 p2B, ref Vector3 intersectLine1, ref Vector3 intersectLine2)
        {
            // https://math.stackexchange.com/questions/2213165/find-shortest-distance-between-lines-in-3d

            Vector3 d1 = p1B - p1A;
            // Both directions are unit length, so t1 and t2 are distances along each line from p1A
            // and p2A, and the d·d terms are the constants below.
            d1.Normalize();
            Vector3 d2 = p2B - p2A;
            d2.Normalize();

            // The two rows state that the connecting vector is perpendicular to d1 and to d2: c·t2
            // - t1 + rowEq1 = 0 and t2 - c·t1 + rowEq2 = 0, where c = d1·d2.
            float d1DotD2 = Vector3.Dot(d2, d1);
            float d1DotD1 = -1;
            float rowEq1 = Vector3.Dot(p2A, d1) - Vector3.Dot(p1A, d1);
            float d2DotD2 = 1;
            float reverseD1DotD2 = -Vector3.Dot(d1, d2);
            float rowEq2 = Vector3.Dot(p2A, d2) - Vector3.Dot(p1A, d2);
            float t1 = 0;
            float t2 = 0;
            // For nearly perpendicular directions, c is about 0, so the first row alone gives t1 =
            // rowEq1. For example, p1A (0,0,0), p1B (1,0,0), p2A (2,0,1), p2B (2,1,1) give t1 = 2,
            // t2 = 0, points (2,0,0) and (2,0,1), and distance 1.
            if (Math.Abs(d1DotD2) > NORMAL_FLOAT_TOLERANCE)
            {
                float inverseD1DotD2 = -1 / d1DotD2;
                // Substituting t2 from the first row into the second gives t1 = (rowEq1/c -
                // rowEq2) / (1/c - c).
                t1 = (-inverseD1DotD2 * rowEq1 - rowEq2) / (d1DotD1 * inverseD1DotD2 + reverseD1DotD2);
                t2 = (-rowEq2 - reverseD1DotD2 * t1) / d2DotD2;
            }
            else
            {
                t1 = -rowEq1 / d1DotD1;
                t2 = (-rowEq2 - reverseD1DotD2 * t1) / d2DotD2;
            }

            // The points lie on the infinite lines. t is not clamped, so they can fall outside the
            // given segments.
            intersectLine1 = p1A + d1 * t1;
            intersectLine2 = p2A + d2 * t2;

            return Vector3.Distance(intersectLine1, intersectLine2);
        }




        /// <summary>
        /// Works per axis, so the result can mix axes from different points. For example, min
        /// (1,5,0) with pos (3,2,-1) becomes (1,2,-1).
        /// </summary>
        internal static void Min(ref Vector3 min, Vector3 pos)
        {
            min.x = Mathf.Min(min.x, pos.x);
            min.y = Mathf.Min(min.y, pos.y);
            min.z = Mathf.Min(min.z, pos.z);
        }

        /// <summary>
        /// The per-axis counterpart of Min: max (1,5,0) with pos (3,2,-1) becomes (3,5,0).
        /// </summary>
        internal static void Max(ref Vector3 max, Vector3 pos)
        {
            max.x = Mathf.Max(max.x, pos.x);
            max.y = Mathf.Max(max.y, pos.y);
            max.z = Mathf.Max(max.z, pos.z);
            
        }
    }
}
