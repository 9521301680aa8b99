/*
 * Holds the finish palette: finishes are filed into category groups that are created on first use,
 * hand positions are forwarded to every group for press tests, and the group container scrolls
 * vertically within limits. Start must cache the two rects before Scroll does anything, and
 * Cleanup destroys all groups so that later finishes start fresh ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FinishesPaletteUI : MonoBehaviour {

    public GameObject SwatchesContainer = null;
    public GameObject SwatchCategoryPrefab = null;
    public Image Background = null;

    private List<FinishCategoryUI> swatchCategories = new List<FinishCategoryUI>();
    private RectTransform backgroundRect = null;
    private RectTransform containerRect = null;

    private float minimumScrollY = 0.0f;
    private float maximumScrollY = 0.0f;

    public void Start()
    {
        this.containerRect = this.SwatchesContainer.GetComponent<RectTransform>();
        this.backgroundRect = this.Background.GetComponent<RectTransform>();
    }

    public void AddFinish(int id, Texture2D texture, Color color, string categoryName, string subCategoryName, string name, FinishSwatchUI.ClickHandler callback)
    {
        bool added = false;

        for (int i = 0; i < this.swatchCategories.Count; i++)
        {
            FinishCategoryUI swatchCategoryUI = this.swatchCategories[i];
            // Matches the identifier that FinishCategoryUI.Initialize builds from the same two
            // names.
            if (swatchCategoryUI.GetIdentifier().Equals(categoryName + subCategoryName))
            {
                swatchCategoryUI.AddFinish(id, texture, color, name, callback);
                added = true;
            }
        }

        if (added == false)
        {
            // No group matched, so a new one is made under SwatchesContainer, given this finish
            // first and then tracked.
            GameObject uiObject = Instantiate(SwatchCategoryPrefab, SwatchesContainer.transform);
            FinishCategoryUI ui = uiObject.GetComponent<FinishCategoryUI>();
            if (ui != null)
            {
                ui.Initialize(categoryName, subCategoryName);
                ui.AddFinish(id, texture, color, name, callback);
                this.swatchCategories.Add(ui);
            }
            else
                Debug.Log("SwatchCategoryPrefab must have a FinishCategoryUI component");
        }
    }

    public void Cleanup()
    {
        for (int i = 0; i < this.swatchCategories.Count; i++)
        {
            Destroy(this.swatchCategories[i].gameObject);
        }
        // Clearing the list keeps AddFinish from matching destroyed groups.
        this.swatchCategories.Clear();
    }

    public void Scroll(Vector3 movementVector)
    {
        if (this.containerRect != null && this.backgroundRect != null)
        {
            this.minimumScrollY = 0.0f;
            // Limits are recomputed on each call so they follow the current container height, and
            // only the y part of the movement is used.
            this.maximumScrollY = (this.containerRect.rect.height + 18.0f) - this.backgroundRect.rect.height;
            float y = this.containerRect.anchoredPosition.y + movementVector.y;

            if (y > this.maximumScrollY)
                y = this.maximumScrollY;
            // The minimum is checked last, so it wins when content is shorter than the background:
            // a container of 100 and a background of 300 give a maximum of -182, and y ends at 0.
            if (y < this.minimumScrollY)
                y = this.minimumScrollY;

            this.containerRect.anchoredPosition = new Vector2(this.containerRect.anchoredPosition.x, y);
        }
    }

    public void CheckForButtonPress(Vector3 otherHandPosition)
    {
        for (int i = 0; i < swatchCategories.Count; i++)
        {
            FinishCategoryUI swatchUI = swatchCategories[i];

            swatchUI.CheckForButtonPress(otherHandPosition);
        }
    }
}
