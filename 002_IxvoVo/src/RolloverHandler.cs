/*
 * Swaps an image between two sprites when the pointer enters or leaves; the methods are virtual so
 * subclasses can swap other sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class RolloverHandler : MonoBehaviour
{
    public Image ImageToSwap;
    public Sprite NormalSprite;
    public Sprite RolloverSprite;

    public virtual void OnPointerEnter()
    {
        ImageToSwap.sprite = RolloverSprite;
    }
    public virtual void OnPointerExit()
    {
        ImageToSwap.sprite = NormalSprite;
    }



}
