/*
 * Spawns one copy of prefab at the center of this object's renderer bounds, shapes its particle
 * system as a box the size of those bounds, and emits five particles at once.
 */
using UnityEngine;

public class CreateBox : MonoBehaviour
{

    public GameObject prefab;

    public ParticleSystemShapeType boxShape = ParticleSystemShapeType.Box;
    Renderer rend;

    Vector3 mSize;
    public Vector3 boxSize;

    Vector3 mPosition;

    void Start()
    {
        rend = GetComponent<Renderer>();
        // Renderer bounds are a world-space axis-aligned box, so a rotated mesh yields a larger
        // box.
        mSize = rend.bounds.size;
        mPosition = rend.bounds.center;
        Debug.Log("Bound Size : " + mSize);
        Debug.Log("Bound Position : " + mPosition);

        CreatePS();
    }

    void CreatePS()
    {
        boxSize = mSize;
        GameObject ps = Instantiate(prefab, mPosition, Quaternion.identity);

        // These shape settings go to the ParticleSystem on the spawned copy.
        var shape = ps.GetComponent<ParticleSystem>().shape;
        shape.shapeType = boxShape;
        shape.scale = boxSize;
        ps.GetComponent<ParticleSystem>().Emit(5);
    }

}
