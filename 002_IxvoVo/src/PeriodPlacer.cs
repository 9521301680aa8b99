using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adds a "." Text just after the last character of MiddleText, copying StartingText's font and
/// style.
/// </summary>
public class PeriodPlacer : MonoBehaviour
{
    public Text StartingText;
    public Text MiddleText;

    // Start is called before the first frame update
    void Start()
    {
        GameObject go = Instantiate(StartingText.gameObject, MiddleText.transform.parent);
        Text newText = go.GetComponent<Text>();
        newText.text = ".";
        newText.font = StartingText.font;

        newText.color = StartingText.color;
        newText.fontSize = StartingText.fontSize;
        newText.fontStyle = StartingText.fontStyle;
        newText.alignment = TextAnchor.MiddleLeft;

        // Mixes an anchor fraction with offsets in units; +1 leaves a one unit gap before the
        // period.
        float newX = MiddleText.rectTransform.anchorMin.x + MiddleText.rectTransform.offsetMin.x + (MiddleText.preferredWidth) + 1;

        // For centred text, moves from the rect's left edge to the text's left edge: add half the
        // rect width, then subtract half the text width.
        if (MiddleText.alignment == TextAnchor.LowerCenter || MiddleText.alignment == TextAnchor.MiddleCenter || MiddleText.alignment == TextAnchor.UpperCenter)
        {
            //Work with the center anchor point rather than the left edge when we are working with text that is centered
            newX += MiddleText.rectTransform.rect.width * 0.5f;
            //Remove half the text width so we have the left edge of the text
            newX -= MiddleText.preferredWidth * 0.5f;
        }

        RectTransform thisRect = go.GetComponent<RectTransform>();
        thisRect.anchorMin = new Vector2(0.0f, 0.5f);
        thisRect.anchorMax = new Vector2(0.0f, 0.5f);
        thisRect.pivot = new Vector2(0.0f, 0.5f);

        thisRect.anchoredPosition = new Vector2(0.0f, 0.0f);
        // Puts the period newX units in from the parent's left edge, 12 units wide.
        thisRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, newX, 12);
    }
}
