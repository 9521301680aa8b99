/*
 * Colour swatch: a click reports itself to the parent profile UI, and each frame the swatch
 * matching the parent's chosen colour moves the shared selection indicator onto itself.
 */
using UnityEngine;
using UnityEngine.UI;
using IxvoVo;

public class ColorButton : MonoBehaviour
{
    public UserProfileUI parent;
    public Color color;

    public void Update() {
        if (color.Equals(parent.newColor)) {
            Select();
        }
    }

    public void OnButtonClicked() {
        parent.ColorClicked(this);
    }

    private void Select() {
        if (parent.SelectionIndicator != null) {
            parent.SelectionIndicator.SetActive(true);
            parent.SelectionIndicator.transform.position = transform.position;
        }
    }
}
