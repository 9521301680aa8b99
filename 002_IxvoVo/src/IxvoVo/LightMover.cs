/*
 * Pushes a light object out of scene geometry. While its trigger overlaps a collider tagged Scene,
 * each enter or stay event moves it away from that collider's renderer bounds center. After more
 * than 200 moves, the light is destroyed and removed from EntityManager's light list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxvoVo
{
    public class LightMover : MonoBehaviour
    {

        public static readonly float COLLIDER_RADIUS = 4 * Assets.IxvoVo.Scripts.Utilities.ConversionUtilities.INCHES_TO_METERS;
        public static readonly float THRESHOLD = 0.01f * Assets.IxvoVo.Scripts.Utilities.ConversionUtilities.INCHES_TO_METERS;

        public long Id { get; internal set; }

        int moves = 0;

        void Start()
        {
            moves = 0;
        }

        void OnTriggerEnter(Collider other)
        {
            MoveLight(other);
        }

        void OnTriggerStay(Collider other)
        {
            MoveLight(other);
        }

        private void MoveLight(Collider other)
        {
            if (other.tag.Equals("Scene"))
            {
                Vector3 lightPosition = gameObject.transform.position;

                MeshRenderer meshRenderer = other.GetComponent<MeshRenderer>();
                // Without a MeshRenderer, the push direction falls back to world left.
                Vector3 normal = Vector3.left;
                if (meshRenderer != null)
                {
                    normal = lightPosition - meshRenderer.bounds.center;
                    normal.Normalize();
                }
                // Each step is 4 inches plus 0.01 inch, converted to meters.
                normal = normal * (COLLIDER_RADIUS + THRESHOLD);
                gameObject.transform.position = gameObject.transform.position + normal;
                moves++;
                if (moves > 200)
                {
                    Destroy(gameObject);
                    EntityManager.Instance.Lights.Remove(Id);
                }
            }
        }
    }
}
