/*
 * While the static moving flag is true, each frame spawns a prefab copy at this object's pose,
 * then eases the object toward _newPos.
 */
using UnityEngine;

// sample script for spawning game objects
public class SpawnGameObject : MonoBehaviour
{
    public GameObject prefab;

    public static bool moving = true;

    private Vector3 _newPos;

    private void Update()
    {
        if (moving)
        {
            Instantiate(prefab, transform.position, transform.rotation);
            transform.position = Vector3.Lerp(transform.position, _newPos, Time.deltaTime);
        }
    }
}
