using UnityEngine;

public class ChangeNamePanel : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Only deactivates the panel; it is not destroyed.
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);
    }
}
