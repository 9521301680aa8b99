/*
 * Sets up one tile in a list of public experiences: an optional thumbnail, a title made from the
 * file name, and a click callback.
 */
using IxvoVo;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PublicExperienceUI : MonoBehaviour
{
    public Image Icon;
    public Text FilenameText;

    UnityEngine.Events.UnityAction mCallback; 	

    public void Initialize(Texture2D thumbnail, String filename, UnityEngine.Events.UnityAction callback)
    {

        if (thumbnail != null)
        {
            // Uses the whole texture with a centred pivot; a null thumbnail leaves the image's
            // existing sprite.
            Icon.sprite = Sprite.Create(thumbnail, new Rect(0, 0, thumbnail.width, thumbnail.height), new Vector2(0.5f, 0.5f));
        }

        FilenameText.text = Assets.IxvoVo.Scripts.Utilities.ConversionUtilities.ConvertFilenameToTitle(filename);
        mCallback = callback;
    }



    public void OnClick()
    {
        // Clicks before Initialize, or with a null callback, do nothing.
        if (mCallback != null)
        {
            mCallback();
        }
    }
}
