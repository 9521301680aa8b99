/*
 * On start, enables the attached particle system's shape module and makes it emit from myMesh.
 */
using UnityEngine;

public class PSObjectShape : MonoBehaviour
{

    public Mesh myMesh;

    // Use this for initialization
    void Start()
    {
        var shape = GetComponent<ParticleSystem>().shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Mesh;
        shape.mesh = myMesh;
    }

}
