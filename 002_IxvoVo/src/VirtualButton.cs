/*
 * Shows a mode button in one of three looks: normal, highlighted or selected. It toggles a normal
 * and a selected model and, when a UI Button is present, swaps its image between the original and
 * pressed sprites and scales the image's parent. Normal, Highlight and Select refresh the visuals
 * only when the state actually changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class VirtualButton : MonoBehaviour
{
	public TouchableMenu.ModeType Mode;
	public bool DemosOnly;
	public bool HostOnly;
	public GameObject NormalModel;
	public GameObject SelectedModel;

	private enum State
	{
		Normal,
		Highlighted,
		Selected
	}

	private Sprite activeSprite;
	private Sprite normalSprite;
	private Image TargetImage;

	private State m_currentState;

    // Start is called before the first frame update
    void Start()
    {
        m_currentState = State.Normal;

		Button button = GetComponent<Button>();
		if (button)
		{
			var spriteState = button.spriteState;
			activeSprite = spriteState.pressedSprite;
			TargetImage = button.targetGraphic as Image;
			if (TargetImage)
			{
				normalSprite = TargetImage.sprite;
			}
		}

		UpdateVisibility();
    }

	public void Normal()
	{
		if (m_currentState != State.Normal)
		{
			m_currentState = State.Normal;
			UpdateVisibility();
		}
	}

	public void Highlight()
	{
		if (m_currentState != State.Highlighted)
		{
			m_currentState = State.Highlighted;
			UpdateVisibility();
		}
	}

	public void Select()
	{
		if (m_currentState != State.Selected)
		{
			m_currentState = State.Selected;
			UpdateVisibility();
		}
	}

	private void UpdateVisibility()
	{
		// Highlighted hides both models.
		if (NormalModel)
		{
			NormalModel.SetActive(m_currentState == State.Normal);
		}
		if (SelectedModel)
		{
			SelectedModel.SetActive(m_currentState == State.Selected);
		}

		if (TargetImage)
		{
			TargetImage.sprite = m_currentState == State.Normal ? normalSprite : activeSprite;
			// The parent is scaled to 1/10000, or 1.2 times that when not Normal, so Highlighted
			// and Selected both look enlarged.
			TargetImage.transform.parent.gameObject.GetComponent<RectTransform>().localScale = m_currentState == State.Normal ? Vector3.one / 10000 : new Vector3(1.2f, 1.2f, 1.2f) / 10000;

        }
	}
}
