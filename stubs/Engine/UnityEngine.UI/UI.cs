// Stand-in for UnityEngine.UI: plain holders of what the game sets; their events invoke their listeners.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        public virtual void SetNativeSize() { }
    }
    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
        public Font font;
        public float lineSpacing = 1;
        public TextAnchor alignment;

        string Plain { get { return System.Text.RegularExpressions.Regex.Replace(text ?? "", "<[^>]+>", ""); } }
        // No font renderer: a line is fontSize high and a character about fontSize wide.
        public float preferredWidth
        {
            get
            {
                float w = 0;
                foreach (var line in Plain.Split('\n')) w = Math.Max(w, line.Length * fontSize);
                return w;
            }
        }
        public float preferredHeight
        {
            get
            {
                float width = rectTransform.rect.width;
                int lines = 0;
                foreach (var line in Plain.Split('\n'))
                    lines += Math.Max(1, width <= 0 ? 1 : (int)Math.Ceiling(line.Length * fontSize / width));
                return lines * fontSize * lineSpacing;
            }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Sprite overrideSprite;
        public Type type;
        public float fillAmount = 1;
        public bool preserveAspect;
        public override void SetNativeSize()
        {
            var s = overrideSprite ?? sprite;
            // The sprite's pixel size is copied as is; Unity divides it by the sprite's pixels per
            // unit over the canvas reference pixels per unit and also sets anchorMax to anchorMin.
            if (s) rectTransform.sizeDelta = s.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    [Serializable]
    public struct SpriteState { }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable = true;
        public Graphic targetGraphic;
        public Transition transition = Transition.ColorTint;
        public SpriteState spriteState;
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>
        /// Only interactable is checked; Unity also ignores the click when the button is inactive,
        /// when a parent CanvasGroup blocks interaction, or when the press is not the left button.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { if (interactable) onClick.Invoke(); }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        public Graphic graphic;
        bool m_IsOn;
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                // There is no allowSwitchOff rule, so a grouped toggle can go off and leave none
                // on. Unity keeps it on in that case unless the group allows switching off.
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (value && group) group.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> toggles = new List<Toggle>();
        internal void NotifyToggleOn(Toggle t)
        {
            foreach (var o in FindObjectsOfType<Toggle>()) if (o.group == this && o != t) o.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0, maxValue = 1;
        public bool wholeNumbers;
        float m_Value;
        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public Text textComponent;
        public Graphic placeholder;
        public ContentType contentType;
        public TouchScreenKeyboardType keyboardType;
        public bool isFocused { get; private set; }
        public bool wasCanceled { get; private set; }
        string m_Text = "";
        public string text
        {
            get { return m_Text; }
            set
            {
                // The text is stored without a contentType check, while Unity's InputField drops
                // characters the content type rejects, such as letters in an IntegerNumber field.
                string v = value ?? "";
                if (m_Text == v) return;
                m_Text = v;
                if (textComponent) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }
        public override void Select() { base.Select(); isFocused = true; }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public Text captionText;
        public List<OptionData> options = new List<OptionData>();
        int m_Value;
        public int value
        {
            get { return m_Value; }
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (m_Value == v) return;
                m_Value = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }
        public void AddOptions(List<string> o) { foreach (var s in o) options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<OptionData> o) { options.AddRange(o); RefreshShownValue(); }
        public void RefreshShownValue() { if (captionText && options.Count > 0) captionText.text = options[Mathf.Clamp(m_Value, 0, options.Count - 1)].text; }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public bool horizontal = true, vertical = true;
        public float verticalNormalizedPosition = 1;
    }

    public class LayoutElement : UIBehaviour
    {
        public float minHeight = -1, preferredWidth = -1, preferredHeight = -1;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
        // The layout pass: a text on this object is sized to what it needs. Runtime.Frame runs it
        // for every active fitter, started or not, before the Updates (after input, which tests
        // give between frames) and after the LateUpdates, as Unity lays out a canvas.
        internal void Fit()
        {
            var text = GetComponent<Text>();
            if (text == null) return;
            var rt = (RectTransform)transform;
            // Only PreferredSize acts, and only from a Text here; Unity's fitter also handles
            // MinSize and reads sizes from any layout element, such as a layout group.
            if (horizontalFit == FitMode.PreferredSize) rt.sizeDelta = new Vector2(text.preferredWidth, rt.sizeDelta.y);
            if (verticalFit == FitMode.PreferredSize) rt.sizeDelta = new Vector2(rt.sizeDelta.x, text.preferredHeight);
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio = 1;
    }

    public class RectMask2D : UIBehaviour { }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }

    public sealed class CanvasGroup : Behaviour
    {
        /// <summary>
        /// These values are only held; Unity's CanvasGroup applies alpha and the flags to every
        /// graphic and selectable below it.
        /// </summary>
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }
}
