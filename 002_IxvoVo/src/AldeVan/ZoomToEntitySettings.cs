/*
 * Holds the parameters of one zoom-to flight: target bounds, look direction, ending and peak
 * heights, flight time, side bump, minimum view distance and whether to rotate the camera. The
 * values are built from raw float arrays, never change after construction, and are read through
 * getters by the zoom animation code.
 */
using UnityEngine;

namespace AldeVan
{
    public class ZoomToEntitySettings
    {
        private Bounds boundingCube;
        private Vector3 lookVector;
        /// <summary>
        /// These initializers are always overwritten, because the only constructor assigns every
        /// field.
        /// </summary>
        private float endingHeight = 1.2f;
        private float flightHeight = 5.5f;
        /// <summary>
        /// Read as milliseconds: ZoomToEntityAction divides it by 1000 for its wait and by 2000 for
        /// each bookmark's fly time.
        /// </summary>
        private float flightTime3d = 2000.0f;
        private float verticalAvoidanceBump = 1.0f;
        private float minimumViewDistance = 1.0f;
        private bool rotateCamera = true;

        /// <summary>
        /// Each array must hold at least three elements, read as x, y, z; a shorter array throws
        /// IndexOutOfRangeException. sizeArray is the full size of the box, not half-extents.
        /// </summary>
        public ZoomToEntitySettings(float[] centerArray, float[] sizeArray, float[] lookVectorArray, float endingHeight, float flightHeight, float flightTime, float sideBump, float minimumViewDistance, bool rotateCamera)
        {
            this.boundingCube = new Bounds(new Vector3(centerArray[0], centerArray[1], centerArray[2]), new Vector3(sizeArray[0], sizeArray[1], sizeArray[2]));
            this.lookVector = new Vector3(lookVectorArray[0], lookVectorArray[1], lookVectorArray[2]);
            this.endingHeight = endingHeight;
            this.flightHeight = flightHeight;
            this.flightTime3d = flightTime;
            this.verticalAvoidanceBump = sideBump;
            this.minimumViewDistance = minimumViewDistance;
            this.rotateCamera = rotateCamera;
        }

        public Bounds GetBounds()
        {
            return this.boundingCube;
        }

        public Vector3 GetLookVector()
        {
            return this.lookVector;
        }

        public bool ShouldRotateCamera()
        {
            return this.rotateCamera;
        }

        public float GetMinimumViewDistance()
        {
            return this.minimumViewDistance;
        }

        public float GetFlightPeakHeight()
        {
            return this.flightHeight;
        }

        public float GetVerticalAvoidanceBump()
        {
            return this.verticalAvoidanceBump;
        }

        public float GetEndingFlightHeight()
        {
            return this.endingHeight;
        }

        public float GetFlightTime3d()
        {
            return this.flightTime3d;
        }
    }
}
