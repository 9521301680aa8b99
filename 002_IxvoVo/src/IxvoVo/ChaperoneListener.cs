/*
 * Shows a boundary mesh and fades its opacity as the main camera gets near it, enters its box
 * collider, or moves fast. Each frame it acts only when no stage id is set (-1), or when the
 * current VR destination is a stage with this id. Otherwise, or when the camera is outside the box
 * and moving slowly, the renderer is disabled. Opacity comes either from the camera's distance to
 * the mesh collider bounds or from how far the camera velocity exceeds the threshold.
 */
using UnityEngine;

namespace IxvoVo
{
    public class ChaperoneListener : MonoBehaviour
    {
        internal long myStageId = -1;
        internal float maxDistanceSqr = 2f;
        internal float velocityPerSecondThreshold = 1f;

        public static float maxVelocityPerSecond = 1f;
        public const float velocityFadeSpan = 0.35f;

        private bool visible = true;

        // Use this for initialization
        void Start()
        {
            // Raises the shared static maximum to at least this instance's threshold. Once every
            // instance has started, it holds the largest of its initial value and all their
            // thresholds.
            maxVelocityPerSecond = Mathf.Max(maxVelocityPerSecond, velocityPerSecondThreshold);
        }

        // Update is called once per frame
        void Update()
        {
            bool hit = false;
            // && binds tighter than ||, so a stage id of -1 passes regardless of the current
            // destination.
            if (myStageId == -1 ||
                EntityManager.Instance.CurrentVRDestId != -1 &&
                EntityManager.Instance.IsCurrentVRDestAStage &&
                EntityManager.Instance.CurrentVRDestId == myStageId)
            {
                GameObject mainCamera = ClientChooser.getMainCamera();
                if (mainCamera == null)
                {
                    // Returning here skips the hide step below, so the renderer keeps its last
                    // state while there is no camera.
                    return;
                }

                bool contains = false;
                Vector3 point = Vector3.zero;
                BoxCollider boxCollider = GetComponent<BoxCollider>();
                if (boxCollider != null)
                {
                    Bounds bounds = boxCollider.bounds;
                    point = mainCamera.transform.position;
                    contains = bounds.Contains(point);
                    bool useVelocityFade = false;
                    // If contains is false but the velocity of the camera is high, then
                    // contains is true anyway.
                    if (!contains && EntityManager.Instance.ChaperoneCameraVelocity > velocityPerSecondThreshold)
                    {
                        contains = true;
                        useVelocityFade = true;
                    }

                    // Update transparency if contains (or the special velocity condition is met.)
                    if (contains)
                    {
                        hit = true;
                        GetComponent<MeshRenderer>().enabled = visible = true;
                        float alpha = 0.0f;
                        float distance = 0.0f;
                        if (useVelocityFade)
                        {
                            // For example, velocity 1.175 with threshold 1 gives 0.175 / 0.35 =
                            // 0.5 alpha. Any velocity of 1.35 or more clamps to alpha 1.
                            distance =
                                (EntityManager.Instance.ChaperoneCameraVelocity - velocityPerSecondThreshold) /
                                velocityFadeSpan;
                        }
                        else
                        {
                            // The squared distance is 0 inside the mesh bounds. With
                            // maxDistanceSqr 2, a squared distance of 1.5 gives (1 - 0.75) * 2 =
                            // 0.5. A squared distance of 0.5 gives (1 - 0.25) * 2 = 1.5, which
                            // clamps to 1.
                            distance = GetComponent<MeshCollider>().bounds.SqrDistance(point);
                            distance = Mathf.Min(distance, maxDistanceSqr) / maxDistanceSqr;
                            distance = 1.0f - distance;
                            distance = distance * 2; // entity becomes opaque at maxDistance/2
                        }

                        if (distance > 1.0f)
                        {
                            alpha = 1.0f;
                        }
                        else if (distance < 0.0f)
                        {
                            alpha = 0.0f;
                        }
                        else
                        {
                            alpha = distance;
                        }
                        Material mat = GetComponent<MeshRenderer>().material;
                        Color color = mat.color;
                        color.a = alpha;
                        // Reading .material gives this renderer its own material instance, so
                        // other objects sharing the material keep their alpha.
                        mat.SetColor("_Color", color);
                    }
                }
            }
            // The visible flag stops the renderer from being disabled again every frame once it is
            // hidden.
            if (!hit && visible)
            {
                GetComponent<MeshRenderer>().enabled = visible = false;
            }
        }
    }
}
