// Stand-in for TextMesh Pro's TMP_Dropdown: keeps its options and the chosen index (held within the options, firing
// onValueChanged on a change) and shows the chosen option's text in its caption; no list is drawn. The host picks an
// option with Choose.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [field: SerializeField] public string text { get; set; }
            public OptionData() { }
            public OptionData(string text) => this.text = text;
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<OptionData> optionList;
        [SerializeField] int chosen;
        [field: SerializeField] public TMP_Text captionText { get; set; }
        [field: SerializeField] public DropdownEvent onValueChanged { get; set; }

        public List<OptionData> options
        {
            get => optionList;
            set { optionList = value; RefreshShownValue(); }
        }

        public int value { get => chosen; set => Pick(value, true); }
        public void SetValueWithoutNotify(int input) => Pick(input, false);

        void Pick(int index, bool notify)
        {
            if (index == chosen || optionList.Count == 0) return;
            chosen = Mathf.Clamp(index, 0, optionList.Count - 1);
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(chosen);
        }

        void Start() => RefreshShownValue();

        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = optionList.Count > 0 ? optionList[Mathf.Clamp(chosen, 0, optionList.Count - 1)].text ?? "" : "";
        }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options) optionList.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            optionList.Clear();
            chosen = 0;
            RefreshShownValue();
        }

        /// <summary>Host: picks the option at index, as a click on it in the open list does (when the dropdown can be used).</summary>
        public void Choose(int index)
        {
            if (IsActive() && IsInteractable()) value = index;
        }
    }
}
