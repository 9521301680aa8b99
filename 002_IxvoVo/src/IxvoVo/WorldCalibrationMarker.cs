/*
 * A plain data record for one calibration marker, holding its entity ID, string identifier,
 * position and heading. The constructor sets all four, and they remain public fields that can be
 * changed afterward.
 */
using UnityEngine;

namespace IxvoVo
{
    public class WorldCalibrationMarker
    {
        public long EntityID;
        public string Identifier;

        public Vector3 MarkerPosition;
        public float MarkerHeading;

        public WorldCalibrationMarker(long entityID, string identifier, Vector3 markerPosition, float markerHeading)
        {
            EntityID = entityID;
            Identifier = identifier;
            MarkerPosition = markerPosition;
            MarkerHeading = markerHeading;
        }
    }
}
