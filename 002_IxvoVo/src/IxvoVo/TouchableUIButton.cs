/*
 * Lets a hand-controller pointer press a UI button by pushing into it. Each frame, the pointer's
 * depth in front of the button drives a hover state machine, and the button face moves along its
 * local z to follow the push. A push that reaches the button's plane invokes its click handler.
 * Start builds a dark, semi-transparent copy of the button's graphic as a sibling drawn beneath
 * it, and OnEnable/OnDisable keep that shadow's active flag in step with the button. On a CurvedUI
 * canvas, depth and in-plane position are recomputed from the pointer's intersection with the
 * curved surface.
 */
using UnityEngine.Events;
using CurvedUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Valve.VR;
using IxvoVo;
using UnityEngine.Playables;

namespace IxvoVo {
public class TouchableUIButton : MonoBehaviour
{
    public enum ButtonState {Normal, Highlight, Pressed, Disabled}
    
    public enum HoverState {Outside, InFront, InFrontClose, Inside, Behind} 
    
    /// <summary>
    /// Depths in local z, where more negative is farther in front. Below −250 the pointer is just
    /// in front. From −250 up to −40 it is close and highlights the button. −40 is the resting
    /// depth the face is parked at, and 0 is fully pressed, where the click fires.
    /// </summary>
    private const float UNPRESSED_CLOSE_POSITION = -250;
    private const float UNPRESSED_POSITION = -40;
    private const float FULLY_PRESSED_POS = 0f;

    /// <summary>
    /// Reset to Outside on every enable, so a re-enabled button starts a fresh approach.
    /// </summary>
    internal HoverState mHoverState;
    /// <summary>
    /// The CurvedUISettings lookup happens once, on the first IsPushed. A null result is kept and
    /// not searched again.
    /// </summary>
    private bool checkForCurvedUI = true;
    private GameObject shadow;
    /// <summary>
    /// Clicks fired from Update are at least 0.8 s apart.
    /// </summary>
    internal float timeClicked;
    private CurvedUISettings curvedSettings;

    void Start()
    {
        // Requires a Button with a targetGraphic on this GameObject; Start throws otherwise.
        Graphic graphic = GetComponent<Button>().targetGraphic;
        RectTransform originalRT = graphic.GetComponent<RectTransform>();
        var index = transform.GetSiblingIndex();

        // Create the shadow
        var newGameObject = new GameObject();
        newGameObject.name = "Shadow of " + gameObject.name;
        // The shadow first shares the graphic's parent, so the copied RectTransform values mean
        // the same thing for both.
        newGameObject.transform.SetParent(graphic.transform.parent, false);

        newGameObject.transform.SetAsFirstSibling();
        shadow = newGameObject;


        RectTransform shadowRT = newGameObject.AddComponent<RectTransform>();

        // Add RectTransform, copy values
        shadowRT.position = originalRT.position;
        shadowRT.rotation = originalRT.rotation;
        shadowRT.localScale = originalRT.localScale;

        shadowRT.pivot = new Vector2(originalRT.pivot.x, originalRT.pivot.y);
        shadowRT.anchorMin = new Vector2(originalRT.anchorMin.x, originalRT.anchorMin.y);
        shadowRT.anchorMax = new Vector2(originalRT.anchorMax.x, originalRT.anchorMax.y);

        shadowRT.offsetMin = new Vector2(originalRT.offsetMin.x, originalRT.offsetMin.y);
        shadowRT.offsetMax = new Vector2(originalRT.offsetMax.x, originalRT.offsetMax.y);
        shadowRT.anchoredPosition = new Vector2(originalRT.anchoredPosition.x, originalRT.anchoredPosition.y);
        shadowRT.sizeDelta = new Vector2(originalRT.sizeDelta.x, originalRT.sizeDelta.y);

        // Reparenting with worldPositionStays true keeps the copied world placement under the
        // button's parent.
        newGameObject.transform.SetParent(transform.parent, true);
        // Taking the button's index pushes the button one slot later, so the shadow draws first
        // and sits underneath it.
        newGameObject.transform.SetSiblingIndex(index);

        // An Image shadow copies the sprite and its draw settings. Any other graphic gets a
        // RawImage using the graphic's mainTexture.
        if (graphic is Image)
        {
            var originalImage = graphic as Image;
            var shadowImage = newGameObject.AddComponent<Image>();
            shadowImage.type = originalImage.type;
            shadowImage.color = new Color(0,0,0,.75f);
            shadowImage.sprite = originalImage.sprite;
            shadowImage.preserveAspect = originalImage.preserveAspect;

        } else
        {
            RawImage shadowRawImage = newGameObject.AddComponent<RawImage>();
            shadowRawImage.color = new Color(0, 0, 0, .75f);
            shadowRawImage.texture = graphic.mainTexture;
        }

        // The CurvedUI vertex effect lets the shadow's mesh bend with a curved canvas; SetDirty
        // marks it for rebuilding.
        newGameObject.AddComponent<CurvedUIVertexEffect>().SetDirty();

        newGameObject.SetActive(gameObject.activeSelf);
    }

    // Update is called once per frame
    void Update()
    {
        // Runs only when an HMDUIManager exists. It fires when IsPushed reports a press and at
        // least 0.8 s have passed since the last click.
        if(HMDUIManager.Instance != null && IsPushed(HandControllerInput.dominantPointerPosition, HandControllerInput.closestDominantPointerPosition) && Time.time > timeClicked + 0.8f)
        {
            UserInteractionManager.Instance.RumbleDominantHand();

            // The click handler may be on this object or a child. It receives a fresh
            // PointerEventData for the current EventSystem, with no position set.
            IPointerClickHandler click = GetComponent<IPointerClickHandler>();
            if (click == null)
            {
                click = GetComponentInChildren<IPointerClickHandler>();
            }
            if (click != null)
            {
                PointerEventData p = new PointerEventData(UnityEngine.EventSystems.EventSystem.current);
                // Stamped before invoking, so the 0.8 s gap counts from this click even if the
                // handler fails.
                timeClicked = Time.time;
                click.OnPointerClick(p);
            }
        }
    }

    public void OnEnable()
    {
        mHoverState = HoverState.Outside;

        if (shadow != null)
        {
            shadow.SetActive(true);
        }
    }

    private void OnDisable()
    {
        if (shadow != null)
        {
            shadow.SetActive(false);
        }
    }

    /// <summary>
    /// Applies the Button's own transition visuals by hand for the pushed states. Only ColorTint
    /// and SpriteSwap transitions are handled; any other transition type changes nothing.
    /// </summary>
    private void switchButtonStateTo(ButtonState newState)
    {
        if(newState == ButtonState.Normal) { // since highlight => pressed => normal directly for controller, don't need to do this
            if (mHoverState == HoverState.Outside || mHoverState == HoverState.InFront)
            {
               return;
            }
        }

        Selectable.Transition transitionType = GetComponent<Button>().transition;
        if (transitionType == Selectable.Transition.ColorTint)
        {
            Color newColor;
            switch (newState)
            {
                case ButtonState.Normal:
                    newColor = GetComponent<Button>().colors.normalColor;
                    break;
                case ButtonState.Highlight:
                    newColor = GetComponent<Button>().colors.highlightedColor;
                    break;
                case ButtonState.Pressed:
                    newColor = GetComponent<Button>().colors.pressedColor;
                    break;
                case ButtonState.Disabled:
                    newColor = GetComponent<Button>().colors.disabledColor;
                    break;
                default:
                    newColor = GetComponent<Button>().colors.normalColor;
                    break;
            }

            GetComponent<Button>().targetGraphic.color = newColor;
        }
        else if (transitionType == Selectable.Transition.SpriteSwap)
        {
            Sprite newSprite;
            switch (newState)
            {
                case ButtonState.Normal:
                    // A null override sprite lets the Image show its own sprite again.
                    newSprite = null;
                    break;
                case ButtonState.Highlight:
                    newSprite = GetComponent<Button>().spriteState.highlightedSprite;
                    break;
                case ButtonState.Pressed:
                    newSprite = GetComponent<Button>().spriteState.pressedSprite;
                    break;
                case ButtonState.Disabled:
                    newSprite = GetComponent<Button>().spriteState.disabledSprite;
                    break;
                default:
                    newSprite = null;
                    break;
            }
 
            Graphic targetGraphic = GetComponent<Button>().targetGraphic;
            if (targetGraphic is Image)
            {
                (targetGraphic as Image).overrideSprite = newSprite;
            }
        }
    }

    /// <summary>
    /// Returns true only on a frame where the pointer is inside the button's rect, the state is
    /// already Inside, and depth has reached 0. Every other path returns false and may update the
    /// state, visuals or face depth.
    /// </summary>
    public bool IsPushed(Vector3 pointerPosition, Vector3 pointerPositionOnCanvas)
    {
        if (checkForCurvedUI && curvedSettings == null)
        {
            curvedSettings = GetComponentInParent<CurvedUISettings>();
            checkForCurvedUI = false;
        }


        // When the dominant pointer hits a curved canvas other than this button's, the button
        // resets. This also happens when the button has no CurvedUISettings and the pointer is on
        // any curved canvas.
        if(HandControllerInput.dominantCurvedUIIntersected != null && HandControllerInput.dominantCurvedUIIntersected != curvedSettings)
        {
            resetToOutside(GetComponent<RectTransform>());
            return false;
        }

   

        // The pointer in the parent's space; its z is the push depth when the canvas is flat.
        // pointerOnCanvas in the button's own space is used for the bounds test.
        Vector3 pointerInWorld = transform.parent.InverseTransformPoint(pointerPosition);
        Vector3 pointerOnCanvas =  transform.InverseTransformPoint(pointerPosition);
        float z1 = pointerInWorld.z;
        RectTransform rt = GetComponent<RectTransform>();
        Vector3 bottomLeft = new Vector3(rt.rect.xMin, rt.rect.yMin, 0);
        Vector3 topRight = new Vector3(rt.rect.xMax, rt.rect.yMax, 0);

        // On a curved canvas, depth becomes the negative distance from the pointer to its
        // intersection point. It turns positive when the pointer-to-hit direction opposes the
        // curved normal there. Example: a pointer 30 units before the surface gives z1 = −30,
        // inside the press zone.
        if (HandControllerInput.dominantCurvedUIIntersected != null)
        {
            Vector3 dir = pointerPositionOnCanvas - pointerPosition;
            z1 = -(transform.parent.InverseTransformPoint(pointerPositionOnCanvas) - pointerInWorld).magnitude;
            dir.Normalize();
            Vector2 normalizedFlatPosition;
            curvedSettings.ConvertToFlatCanvasSpace(pointerPositionOnCanvas, out normalizedFlatPosition);
            if (Vector3.Dot(curvedSettings.CanvasToCurvedCanvasNormal(normalizedFlatPosition), dir) < 0)
            {
                z1 = z1 * -1;
            }
            // The in-plane test uses the intersection mapped to flat canvas coordinates, then into
            // the button's space.
            pointerOnCanvas = transform.InverseTransformPoint(curvedSettings.transform.TransformPoint(normalizedFlatPosition));
        }

        // Worked approach: Outside with z1 −300 goes to InFront; at −100 it goes to InFrontClose
        // and highlights; at −20 it goes to Inside and shows pressed. The next frame at −20 moves
        // the face to z −20, and at 0 the face snaps to 0 and a click is reported.
        if (pointerOnCanvas.x >= bottomLeft.x && pointerOnCanvas.x <= topRight.x &&
            pointerOnCanvas.y >= bottomLeft.y && pointerOnCanvas.y <= topRight.y)
        {

            switch (mHoverState)
            {
                case HoverState.Inside:
                    switchButtonStateTo(ButtonState.Pressed);
                    if (z1 >= 0)
                    { //****THIs is where click is run!
                        rt.anchoredPosition3D = new Vector3(rt.anchoredPosition3D.x, rt.anchoredPosition3D.y, 0);
                        return true;
                    } else if (z1 >= UNPRESSED_POSITION)
                    {
                        rt.anchoredPosition3D = new Vector3(rt.anchoredPosition3D.x, rt.anchoredPosition3D.y, z1);
                    } 
                    else
                    {
                        // Pulled back past the resting depth: the face is parked at −40 and the
                        // button drops back to highlighted.
                        rt.anchoredPosition3D = new Vector3(rt.anchoredPosition3D.x, rt.anchoredPosition3D.y, UNPRESSED_POSITION);
                        mHoverState = HoverState.InFrontClose;
                        switchButtonStateTo(ButtonState.Highlight);
                    }
                    break;
                case HoverState.InFront:
                    if (z1 >= UNPRESSED_CLOSE_POSITION)
                    {
                        switchButtonStateTo(ButtonState.Highlight);
                        mHoverState = HoverState.InFrontClose;
                    }
                    break;
                case HoverState.InFrontClose:
                    if (z1 >= UNPRESSED_POSITION)
                    {
                        switchButtonStateTo(ButtonState.Pressed);
                        mHoverState = HoverState.Inside;

                    } else if(z1 < UNPRESSED_CLOSE_POSITION)
                    {
                        // Leaving the close zone restores normal visuals; the state is still
                        // InFrontClose at this call, so the Normal guard does not skip it.
                        switchButtonStateTo(ButtonState.Normal);
                        mHoverState = HoverState.InFront;
                    }
                    break;
                case HoverState.Behind:
                    // A pointer that entered already past −40 must first come back in front of the
                    // resting depth before it can press.
                    if(z1 < UNPRESSED_POSITION) { 
                        switchButtonStateTo(ButtonState.Highlight);
                        mHoverState = HoverState.InFrontClose;
                    }
                    break;
                case HoverState.Outside:
                    if (z1 < UNPRESSED_CLOSE_POSITION) {
                        mHoverState = HoverState.InFront;
                    }
                    else if (z1 < UNPRESSED_POSITION)
                    {
                        switchButtonStateTo(ButtonState.Highlight);
                        mHoverState = HoverState.InFrontClose;
                    }
                    else
                    {
                        // Entering the rect already at or past −40, from the side or from behind,
                        // does not press.
                        mHoverState = HoverState.Behind;
                    }
                    break;
                default:
                    break;
            }
        } else {
            resetToOutside(rt);
        }
        return false;
    }

    /// <summary>
    /// Normal visuals are restored only if the button had left Outside. The face always returns to
    /// the resting depth.
    /// </summary>
    private void resetToOutside(RectTransform rt)
    {
        if(mHoverState != HoverState.Outside)
                {
                    switchButtonStateTo(ButtonState.Normal);
                }
                rt.anchoredPosition3D = new Vector3(rt.anchoredPosition3D.x, rt.anchoredPosition3D.y, UNPRESSED_POSITION);
                mHoverState = HoverState.Outside;
    }    
}
}
