using UnityEngine;

/// <summary>
/// This component has no behaviour; both Unity callbacks are empty.
/// </summary>
public class IgnoreMe : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
