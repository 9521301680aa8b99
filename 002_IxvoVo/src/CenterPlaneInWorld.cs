/*
 * Each frame, centres this object horizontally on the midpoint of EntityManager's WorldMin and
 * WorldMax while keeping its own height, and does nothing if no EntityManager object was found at
 * Start.
 */
using UnityEngine;

using IxvoVo;

public class CenterPlaneInWorld : MonoBehaviour {

    EntityManager entityManager;

	// Use this for initialization
	void Start () {
        GameObject e = GameObject.Find("EntityManager");
        if (e != null)
        {
            entityManager = e.GetComponent<EntityManager>();
        }

    }
	
	// Update is called once per frame
	void Update () {
        if (entityManager != null)
        {
            Vector3 gizmoCenter = (entityManager.WorldMin + entityManager.WorldMax) / 2.0f;
            gizmoCenter.y = this.gameObject.transform.position.y;
            this.gameObject.transform.position = gizmoCenter;
        }
	}
}
