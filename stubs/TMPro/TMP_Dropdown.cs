// Stand-in for TextMesh Pro's TMP_Dropdown: keeps its options and value (clamped, firing onValueChanged as TMP does)
// and shows the chosen option in its caption; no list is drawn. The host picks an option with Choose.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            public OptionData() { }
            public OptionData(string text) => m_Text = text;
            public OptionData(Sprite image) => m_Image = image;
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [field: SerializeField] public RectTransform template { get; set; }
        [field: SerializeField] public TMP_Text captionText { get; set; }
        [field: SerializeField] public Image captionImage { get; set; }
        [field: SerializeField] public Graphic placeholder { get; set; }
        [field: SerializeField] public TMP_Text itemText { get; set; }
        [field: SerializeField] public Image itemImage { get; set; }
        [field: SerializeField] public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public bool IsExpanded { get; private set; }

        public List<OptionData> options
        {
            get => m_Options;
            set { m_Options = value; RefreshShownValue(); }
        }

        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool sendCallback)
        {
            if (input == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(input, placeholder != null ? -1 : 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        protected override void Start() => RefreshShownValue();

        public void RefreshShownValue()
        {
            OptionData data = options.Count > 0 && m_Value >= 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : null;
            if (captionText != null) captionText.text = data?.text ?? "";
            if (captionImage != null) { captionImage.sprite = data?.image; captionImage.enabled = captionImage.sprite != null; }
            if (placeholder != null) placeholder.enabled = options.Count == 0 || m_Value == -1;
        }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (string s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (Sprite s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = placeholder != null ? -1 : 0; RefreshShownValue(); }

        public void Show() { if (IsActive() && IsInteractable()) IsExpanded = true; }
        public void Hide() => IsExpanded = false;
        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();

        /// <summary>Host: opens the list and picks the option at index, as a user's click on it does.</summary>
        public void Choose(int index)
        {
            if (!IsActive() || !IsInteractable()) return;
            value = index;
            Hide();
        }
    }
}
