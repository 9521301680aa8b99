using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swaps the image between normalColor and highlightColor, and only when one of the methods is
/// called.
/// </summary>
public class ChangeImageColor : MonoBehaviour {

    public Image image;
    public Color normalColor;
    public Color highlightColor;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void changeToHighlightColor() {
        image.color = highlightColor;
    }

    public void changeToNormalColor() {
        image.color = normalColor;
    }
}
