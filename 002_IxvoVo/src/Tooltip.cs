/*
 * Sizes and places a tooltip. SetText sizes the width to fit the text, and SetPosition then uses
 * that width to keep the tooltip on screen. Show and Hide toggle the object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
    public Text Label;
    float width;

    public void SetText(string text)
    {
        Label.text = text;

        TextGenerator generator = new TextGenerator();
        TextGenerationSettings generationSettings = Label.GetGenerationSettings(Label.rectTransform.rect.size);
        // The 16 units are extra padding around the measured text width; the measurement uses the
        // label's current rect and font settings.
        width = generator.GetPreferredWidth(text, generationSettings) + 16f;

        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }


    internal void SetPosition(float x, float y)
    {
        // Clamps only the right edge. Example: screen width 1920, width 200 and x 1800 gives x
        // 1720. Before SetText the width is 0, so no clamping happens.
        if (x + width > Screen.width)
        {
            x = Screen.width - width;
        }
        GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
    }

    public void Show()
    {
        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }
}
