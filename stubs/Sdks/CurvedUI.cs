// Stand-in for the CurvedUI asset (curved canvases, laser pointer, input module). Nothing is curved here:
// a canvas maps points and normals as a flat one.
using UnityEngine;

public class CurvedUIInputModule : MonoBehaviour
{
    public enum CUIControlMethod { STEAMVR_LEGACY, OCULUSVR }
}

namespace CurvedUI
{
    public class CurvedUISettings : MonoBehaviour
    {
        public CurvedUIInputModule.CUIControlMethod ControlMethod;

        public void ConvertToFlatCanvasSpace(Vector3 worldPosition, out Vector2 flatPosition)
        {
            flatPosition = transform.InverseTransformPoint(worldPosition);
        }

        public Vector3 CanvasToCurvedCanvasNormal(Vector2 canvasPosition) { return transform.forward; }
    }

    public class CurvedUILaserBeam : MonoBehaviour { }

    public class CurvedUIHandSwitcher : MonoBehaviour
    {
        [SerializeField] private GameObject laserBeam;
        public GameObject getLaserBeam() { return laserBeam; }
    }

    public class CurvedUIVertexEffect : MonoBehaviour
    {
        public void SetDirty() { }
    }

    public class CurvedUITMP : MonoBehaviour { }
}
