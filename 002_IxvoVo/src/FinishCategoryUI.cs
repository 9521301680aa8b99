/*
 * Groups finish swatches under one titled heading: it builds the title from the category and
 * subcategory, instantiates a swatch under SwatchHolder for each added finish, and passes each
 * hand position on to every tracked swatch so that each swatch can test itself for a press.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FinishCategoryUI : MonoBehaviour 
{
    public Text TitleText = null;
    public GameObject SwatchHolder = null;
    public GameObject SwatchPrefab = null;
    
    private string identifier;
    private List<FinishSwatchUI> swatches = new List<FinishSwatchUI>();

    public void Initialize(string categoryName, string subCategoryName)
    {
        // Category and subcategory are joined without a separator, and the palette matches on this
        // string to find an existing group.
        identifier = categoryName + subCategoryName;
        TitleText.text = categoryName + " | <b>" + subCategoryName + "</b>";
    }

    public string GetIdentifier()
    {
        return identifier;
    }

    public void AddFinish(int id, Texture2D texture, Color color, string name, FinishSwatchUI.ClickHandler callback)
    {
        GameObject uiObject = Instantiate(SwatchPrefab, SwatchHolder.transform);
        FinishSwatchUI ui = uiObject.GetComponent<FinishSwatchUI>();
        if (ui != null)
        {
            ui.Initialize(id, texture, color, name, callback);
            this.swatches.Add(ui);
        }
        else
            Debug.Log("SwatchPrefab must have a FinishSwatchUI component");
    }

    public void CheckForButtonPress(Vector3 otherHandPosition)
    {
        for (int i = 0; i < swatches.Count; i++)
        {
            FinishSwatchUI swatchUI = swatches[i];

            swatchUI.CheckForButtonPress(otherHandPosition);
        }
    }
}
