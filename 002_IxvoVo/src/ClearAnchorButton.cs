using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Holds the button reference only.
/// </summary>
public class ClearAnchorButton : MonoBehaviour
{

    public Button DeleteAnchorButton;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

}
