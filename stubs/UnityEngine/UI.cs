// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems) and TextMesh Pro: components that
// keep what the code sets (text, colour, values, listeners) and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        internal override bool needsRectTransform => true;
        public float scaleFactor = 1;
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        internal override bool needsRectTransform => true;
    }

    public class PointerEventData { }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current;
        /// <summary>Set by the host: whether the pointer is over an interface element.</summary>
        public static bool pointerOverUI;
        public GameObject currentSelectedGameObject { get; private set; }
        /// <summary>
        /// Returns only the flag the host sets, whereas Unity's EventSystem answers by raycasting
        /// the pointer against the interface.
        /// </summary>
        public bool IsPointerOverGameObject() => pointerOverUI;
        public void SetSelectedGameObject(GameObject selected)
        {
            if (currentSelectedGameObject == selected) return;
            currentSelectedGameObject?.GetComponent<UnityEngine.UI.Selectable>()?.OnDeselect();
            currentSelectedGameObject = selected;
            selected?.GetComponent<UnityEngine.UI.Selectable>()?.OnSelect();
        }
        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (current == this) current = null; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        /// <summary>
        /// This is a plain field, so values outside 0 to 1 are kept as set, whereas Unity's Image
        /// clamps fillAmount into that range.
        /// </summary>
        public float fillAmount = 1;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
        internal virtual void OnSelect() { }
        internal virtual void OnDeselect() { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn
        {
            get => on;
            set { if (on != value) { on = value; onValueChanged.Invoke(value); } }
        }
        public void SetIsOnWithoutNotify(bool value) => on = value;
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1;
        float current;
        public float value
        {
            get => current;
            set { float v = Mathf.Clamp(value, minValue, maxValue); if (v != current) { current = v; onValueChanged.Invoke(v); } }
        }
        public void SetValueWithoutNotify(float v) => current = Mathf.Clamp(v, minValue, maxValue);
    }

    public class InputField : Selectable
    {
        public string text = "";
    }
}

namespace UnityEngine.UI.ProceduralImage
{
    public class ProceduralImage : Image { }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : MaskableGraphic
    {
        protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize = 36;
        // An estimate: half the font size for each character of the longest line.
        public float preferredWidth => m_text.Split('\n').Max(l => l.Length) * fontSize * 0.5f;
        /// <summary>
        /// This is also an estimate: 1.2 times the font size per line, so two lines at size 36 give
        /// 86.4, whereas TextMesh Pro measures the laid-out text.
        /// </summary>
        public float preferredHeight => m_text.Split('\n').Length * fontSize * 1.2f;
        /// <summary>
        /// Does nothing in this stub, whereas TextMesh Pro regenerates the text mesh at once.
        /// </summary>
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        internal override bool needsRectTransform => false;
    }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        string current = "";
        public bool isFocused { get; private set; }

        public string text
        {
            get => current;
            set { value ??= ""; if (value != current) { current = value; onValueChanged.Invoke(value); } }
        }
        public void SetTextWithoutNotify(string value) => current = value ?? "";
        internal override void OnSelect() { isFocused = true; onSelect.Invoke(current); }
        internal override void OnDeselect()
        {
            if (isFocused) EndEdit();
            onDeselect.Invoke(current);
        }
        // Return in a focused field ends the edit (the field stays selected), as a single-line field does.
        void Update()
        {
            if (isFocused && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
                EndEdit();
        }
        void EndEdit()
        {
            isFocused = false;
            onEndEdit.Invoke(current);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        int current;
        public int value
        {
            get => current;
            // Any integer is kept, even past the last option, whereas TextMesh Pro's dropdown
            // clamps the value to the option range.
            set { if (value != current) { current = value; onValueChanged.Invoke(value); } }
        }
    }
}
