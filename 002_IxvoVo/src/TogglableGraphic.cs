using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swaps the sprite of the Image on the same object between its focused and unfocused look.
/// </summary>
public class TogglableGraphic : MonoBehaviour
{
    public Sprite FocusedSprite;
    public Sprite UnFocusedSprite;

    public void Focus()
    {
        GetComponent<Image>().sprite = FocusedSprite;
    }

    public void UnFocus()
    {
        GetComponent<Image>().sprite = UnFocusedSprite;
    }
}
