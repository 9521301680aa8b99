using UnityEngine;

public class Bounce : MonoBehaviour
{

    public GameObject myObject;

    public float speed = 4f;
    public float height = 0.05f;
    // Update is called once per frame
    void Update()
    {
        var pos = transform.localPosition;
        
        
            var newY = Mathf.Sin(Time.time * speed) * height + pos.y;
            // Reads this object's local position but moves myObject. Only the offset is
            // multiplied by height.
            myObject.transform.localPosition = new Vector3(pos.x, newY, pos.z);
        
    }
}
