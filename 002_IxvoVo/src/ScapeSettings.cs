/*
 * Holds two public fog distances, 1000 and 12000 by default.
 */
using UnityEngine;

public class ScapeSettings : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {

    }

    public float FogStartDistance = 1000;
    public float FogEndDistance = 12000;

}
