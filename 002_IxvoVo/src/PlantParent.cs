/*
 * Places child once at parent's position with a random uniform scale between min and max and a
 * random turn about y. The x and z rotation are taken from this object.
 */
using UnityEngine;
using UnityEngine.UI;
public class PlantParent : MonoBehaviour
{

    public GameObject child;
    public Transform parent;
    public Vector3 pos;
    bool scaleUniform = true;
    public float min;
    public float max;
    void Start()
    {
        Vector3 rotation = transform.eulerAngles;
        Vector3 scaleChange = Vector3.one;

        if (scaleUniform)
        {
            // The float overload of Random.Range can return min and max as well.
            float tempScale = Random.Range(min, max);

            rotation.y = UnityEngine.Random.Range(0.0f, 360.0f);
            scaleChange = new Vector3(tempScale, tempScale, tempScale);
        }

        pos = parent.transform.position;

        child.transform.position = pos;
        child.transform.localScale = scaleChange;
        child.transform.eulerAngles = rotation;

    }
}
