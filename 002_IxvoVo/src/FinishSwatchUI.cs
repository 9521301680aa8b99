/*
 * One selectable finish swatch: Initialize fills it in and leaves it unselected, a hand point
 * pressing into its rectangle selects it, and selecting turns on the highlight, recolours the name
 * and hands the swatch to the click callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinishSwatchUI : MonoBehaviour 
{
    public GameObject SelectedHighlight = null;
    public RawImage FinishImage = null;
    public Text FinishName = null;
    public Color NormalColor;
    public Color HighlightColor;
    public int ID { get; private set; }

    public delegate void ClickHandler(FinishSwatchUI clicked);
    ClickHandler mCallback = null;

    const float BUTTON_THICKNESS = 0.005f;

    bool mSelected = false; 

    public void Initialize(int id, Texture2D image, Color color, string name, ClickHandler callback)
    {
        // A null image keeps whatever texture the prefab already shows, but the colour is still
        // applied as a tint.
        if (image != null)
            FinishImage.texture = image;
        FinishImage.color = color;
        FinishName.text = name;
        ID = id;
        mSelected = false;
        mCallback = callback;
        Unselect();
    }

    public void Select()
    {
        mSelected = true;
        SelectedHighlight.SetActive(true);
        FinishName.color = HighlightColor;
        if (mCallback != null)
        {
            mCallback(this);
        }
    }
    public void Unselect()
    {
        mSelected = false;
        SelectedHighlight.SetActive(false);
        FinishName.color = NormalColor;
    }

    public void CheckForButtonPress(Vector3 otherHandPosition)
    {
        // A selected swatch ignores presses until Unselect, so a hand resting inside it fires the
        // callback only once.
        if (mSelected == false)
        {
            Vector3 position = this.transform.InverseTransformPoint(otherHandPosition);
            RectTransform rt = this.GetComponent<RectTransform>();

            bool horizontalCheck = position.x > rt.rect.xMin && position.x < rt.rect.xMax;
            bool verticalCheck = position.y > rt.rect.yMin && position.y < rt.rect.yMax;
            // With a rect of xMin -50 and xMax 50, a point at local (20, 0, 0.003) selects the
            // swatch, while at z 0.006 it does not.
            bool depthCheck = Mathf.Abs(position.z) < BUTTON_THICKNESS;

            if (horizontalCheck && verticalCheck && depthCheck)
            {
                this.Select();
            }
        }
    }
}
