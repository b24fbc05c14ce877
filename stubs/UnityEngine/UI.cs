// Stand-in for the Unity engine: the UI components (Graphic, Image, Text, Button, InputField, Toggle, Slider, CanvasGroup, layout groups, Canvas) and EventSystem.
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public class RectOffset
    {
        public int left, right, top;
        public RectOffset() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static EventSystem current_;
        // The scene's EventSystem when there is one, else one the engine keeps.
        public static EventSystem current => current_ != null ? current_ : (current_ = new EventSystem());
        protected void Awake() { current_ = this; }
        /// <summary>
        /// Only a focused InputField counts as selected, where Unity tracks whichever object is
        /// selected, buttons included.
        /// </summary>
        public GameObject currentSelectedGameObject => InputField.focused != null && InputField.focused.isFocused ? InputField.focused.gameObject : null;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float fill = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        string s = "";
        public string text { get => s; set => s = value ?? ""; }
    }

    public class Selectable : EventSystems.UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        // Like the editor does when the component is added, the Image beside it is the default target.
        public Image image { get => targetGraphic as Image ?? GetComponent<Image>(); set => targetGraphic = value; }

        public bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        internal static InputField focused;
        string s = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text
        {
            get => s;
            set { value = value ?? ""; if (s == value) return; s = value; onValueChanged.Invoke(value); }
        }

        public bool isFocused => focused == this && enabled && gameObject.activeInHierarchy;
        public void ActivateInputField() { if (enabled && gameObject.activeInHierarchy) focused = this; }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float v;
        public float minValue = 0f, maxValue = 1f;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get => v;
            set
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) value = Mathf.Round(value);
                if (v == value) return;
                v = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public abstract class LayoutGroup : EventSystems.UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;

        // Stacks the active children from the top edge, each frame like the engine's layout pass.
        protected void LateUpdate()
        {
            float at = padding.top;
            foreach (Transform child in transform)
            {
                RectTransform r = child as RectTransform;
                if (r == null || !child.gameObject.activeSelf) continue;
                Vector2 size = r.sizeDelta;
                r.anchoredPosition = new Vector2((padding.left - padding.right) / 2f, -at - size.y / 2f);
                at += size.y + spacing;
            }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
