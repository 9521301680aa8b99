using UnityEngine;
using UnityEngine.UI;

public class ManufacturingLabelUIActions : MonoBehaviour 
{
    public Text Text;
    public RawImage IceIcon;
    public Image BarCode;
    public Sprite[] BarCodeImages;

    public void Show(string textInfo, Texture2D texture)
    {
        // Picks a random barcode sprite each time; an empty array makes Range(0,0) return 0 and
        // the index throws.
        BarCode.sprite = BarCodeImages[Random.Range(0, BarCodeImages.Length)];
        Text.text = textInfo;

        // A null texture hides the icon, and a later non-null call shows it again.
        if (texture == null)
            IceIcon.gameObject.SetActive(false);
        else
        {
            IceIcon.texture = texture;
            IceIcon.gameObject.SetActive(true);
        }

        gameObject.SetActive(true);
    }
}
