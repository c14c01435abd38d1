// Stand-in for UnityEngine.UI's controls: Selectable, Button, Toggle, ToggleGroup, Slider and ScrollRect.
// They keep their values and fire their events as the game expects (clamping, rounding, groups, CanvasGroup
// interactability); nothing is drawn. The host clicks them with Press() or EventSystem.Click.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>The colours of a control's states (kept, not drawn).</summary>
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, disabledColor;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] bool canInteract = true;
        [field: SerializeField] public ColorBlock colors { get; set; }
        public Image image => GetComponent<Image>();

        /// <summary>Switching it off drops the selection from this control.</summary>
        public bool interactable
        {
            get => canInteract;
            set
            {
                canInteract = value;
                EventSystem events = EventSystem.current;
                if (!value && events != null && events.currentSelectedGameObject == gameObject) events.SetSelectedGameObject(null);
            }
        }

        /// <summary>Interactable, and no enabled CanvasGroup above it (up to one that ignores its parents) says otherwise.</summary>
        public bool IsInteractable()
        {
            if (!canInteract) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }

        /// <summary>A press selects the control when it can be used.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [field: SerializeField] public ButtonClickedEvent onClick { get; set; }

        /// <summary>A click: onClick fires when the button is active and interactable.</summary>
        public void Press()
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
        public void OnPointerClick(PointerEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool on;
        [SerializeField] ToggleGroup inGroup;
        [field: SerializeField] public ToggleEvent onValueChanged { get; set; }

        public bool isOn { get => on; set => Change(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Change(value, false);

        public ToggleGroup group
        {
            get => inGroup;
            set { Leave(); inGroup = value; Join(); }
        }

        protected override void OnEnable() => Join();
        protected override void OnDisable() => Leave();

        void Leave() { if (inGroup != null) inGroup.toggles.Remove(this); }
        void Join()
        {
            if (inGroup == null || !IsActive()) return;
            if (!inGroup.toggles.Contains(this)) inGroup.toggles.Add(this);
            if (on) inGroup.TurnOffAllBut(this, true);
        }

        /// <summary>In an active group, turning on turns the others off; the last one on stays on.</summary>
        void Change(bool value, bool notify)
        {
            if (on == value) return;
            on = value;
            if (inGroup != null && inGroup.isActiveAndEnabled && IsActive() && (on || !inGroup.toggles.Any(t => t.on)))
            {
                on = true;
                inGroup.TurnOffAllBut(this, notify);
            }
            if (notify) onValueChanged.Invoke(on);
        }

        /// <summary>A click: flips isOn when the toggle is active and interactable.</summary>
        public void Press()
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
        public void OnPointerClick(PointerEventData eventData) => Press();
    }

    /// <summary>Toggles of which one at most is on, and one always is once any joined.</summary>
    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        internal void TurnOffAllBut(Toggle keep, bool notify)
        {
            foreach (Toggle t in toggles.ToArray())
                if (t != keep)
                {
                    if (notify) t.isOn = false;
                    else t.SetIsOnWithoutNotify(false);
                }
        }

        void Start() => OneOn();
        protected override void OnEnable() => OneOn();

        void OneOn()
        {
            if (toggles.Count == 0) return;
            Toggle first = toggles.FirstOrDefault(t => t.isOn);
            if (first == null) toggles[0].isOn = true;
            else TurnOffAllBut(first, true);
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float min, max = 1, current;
        [SerializeField] bool whole;
        [field: SerializeField] public SliderEvent onValueChanged { get; set; }

        /// <summary>The limits and rounding re-clamp the value, firing onValueChanged when that changes it.</summary>
        public float minValue { get => min; set { min = value; Change(current, true); } }
        public float maxValue { get => max; set { max = value; Change(current, true); } }
        public bool wholeNumbers { get => whole; set { whole = value; Change(current, true); } }
        public float value { get => whole ? Mathf.Round(current) : current; set => Change(value, true); }

        protected override void OnEnable() => Change(current, false);

        void Change(float input, bool notify)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole) v = Mathf.Round(v);
            if (v == current) return;
            current = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    /// <summary>A scroll view: keeps its vertical position as set (overshoot allowed, as when it springs back); 1 is the top.</summary>
    public class ScrollRect : UIBehaviour
    {
        [field: SerializeField] public RectTransform content { get; set; }
        [field: SerializeField] public float verticalNormalizedPosition { get; set; } = 1;
    }
}
