using UnityEngine;

public class WayPoints : MonoBehaviour
{
    public float speed = 4;

    public Transform[] wayPointList;
    public int currentWayPoint = 0;
    private Transform targetWayPoint;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // An empty list does nothing. currentWayPoint wraps with modulo below, so it always stays
        // below Length once walking.
        if (currentWayPoint < wayPointList.Length)
        {
            if (targetWayPoint == null)
                targetWayPoint = wayPointList[currentWayPoint];

            walk();
        }
    }

    void walk()
    {
        // rotate towards the Waypoint
        transform.forward = Vector3.RotateTowards(transform.forward, targetWayPoint.position - transform.position, speed * Time.deltaTime, 0.0F);
        //move towards the WayPoint
        transform.position = Vector3.MoveTowards(transform.position, targetWayPoint.position, speed * Time.deltaTime);

        // Exact equality works because MoveTowards lands exactly on the target once within one
        // step.
        if (transform.position == targetWayPoint.position)
        {
            currentWayPoint = (currentWayPoint + 1) % wayPointList.Length;
            targetWayPoint = wayPointList[currentWayPoint];
        }
    }
}

//Do not make the WayPoint become a child of the animal!
