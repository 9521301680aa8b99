/*
 * Declares calibration state shared through static fields, an anchor name constant and an
 * Inspector-assignable prefab for anchor visuals.
 */
using UnityEngine;

namespace IxvoVo
{
    public class AdvancedCalibrationManager : MonoBehaviour
    {
        public static AdvancedCalibrationManager Instance;

        public static GameObject worldAnchorsRoot = null;

        public const string SIMPLE_SPATIAL_ANCHOR_NAME = "SimpleSpatialAnchor";
        public GameObject worldAnchorGraphicalRepresentationPrefab;
    }
}
