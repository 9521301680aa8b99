// Stand-in for the engine's UI package (UnityEngine.UI, uGUI): controls keep their state and raise their events.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock { public Color normalColor, highlightedColor, pressedColor, disabledColor; }
    public struct SpriteState { public Sprite highlightedSprite, pressedSprite, disabledSprite; }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap }
        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, disabledColor = Color.white };
        public SpriteState spriteState { get; set; }
        public Graphic targetGraphic { get; set; }
        public Image image => targetGraphic as Image;
        public virtual void Select() { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
        void Press() { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
        /// <summary>
        /// Any click presses the button here, since eventData is ignored. Unity presses only on a
        /// left-button click.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) => Press();
        public void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; } = new ToggleEvent();
        bool _isOn;
        public bool isOn { get => _isOn; set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); } }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; } = new SliderEvent();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        float _value;
        /// <summary>
        /// No clamping happens here. Unity's Slider clamps the value into minValue..maxValue before
        /// comparing it and raising onValueChanged.
        /// </summary>
        public float value { get => _value; set { if (_value == value) return; _value = value; onValueChanged.Invoke(value); } }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        // Raised as the edit ends: the field deactivated.
        public SubmitEvent onEndEdit { get; } = new SubmitEvent();
        public string text { get; set; } = "";
        public int caretPosition { get; set; }
        public void ActivateInputField() { }
        public void DeactivateInputField() => onEndEdit.Invoke(text);
    }

    public class Dropdown : Selectable
    {
        public class OptionData { public string text; public OptionData(string text) { this.text = text; } }
        public class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options { get; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; } = new DropdownEvent();
        int _value;
        /// <summary>
        /// Any int is accepted here. Unity clamps the value to the range of option indexes and
        /// ignores it while there are no options.
        /// </summary>
        public int value { get => _value; set { if (_value == value) return; _value = value; onValueChanged.Invoke(value); } }
        public void ClearOptions() { options.Clear(); _value = 0; }
        public void AddOptions(List<string> texts) { foreach (var t in texts) options.Add(new OptionData(t)); }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    public class GraphicRaycaster : MonoBehaviour { }
}
