// Stand-in for TextMesh Pro's TMP_InputField: keeps its text, shows it in its text component (the placeholder only
// while it is empty) and fires onValueChanged on each change and onEndEdit when an edit ends. Selecting the field
// starts an edit, deselecting it ends one. The host types with Type, presses Enter with Submit and clicks away with EndEdit.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType { Standard, IntegerNumber }
        public enum CharacterValidation { None, Integer, Decimal }
        public enum LineType { SingleLine, MultiLineNewline }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] string content = "";
        [field: SerializeField] public TMP_Text textComponent { get; set; }
        [field: SerializeField] public Graphic placeholder { get; set; }
        /// <summary>The most characters typing may reach (0: no limit).</summary>
        [field: SerializeField] public int characterLimit { get; set; }
        [field: SerializeField] public LineType lineType { get; set; }
        [field: SerializeField] public CharacterValidation characterValidation { get; set; }
        [field: SerializeField] public OnChangeEvent onValueChanged { get; set; }
        [field: SerializeField] public SubmitEvent onEndEdit { get; set; }

        bool editing;
        public bool isFocused => editing;

        public string text
        {
            get => content ?? "";
            set
            {
                if (text == value) return;
                content = value ?? "";
                Show();
                onValueChanged.Invoke(content);
            }
        }

        /// <summary>An integer field accepts only the characters of integers.</summary>
        public ContentType contentType
        {
            set => characterValidation = value == ContentType.IntegerNumber ? CharacterValidation.Integer : CharacterValidation.None;
        }

        protected override void OnEnable() => Show();
        protected override void OnDisable() => StopEditing();

        void Show()
        {
            if (textComponent != null) textComponent.text = text;
            if (placeholder != null) placeholder.enabled = text.Length == 0;
        }

        /// <summary>Starts an edit (when the field can be used) and makes it the selected object.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            editing = true;
            EventSystem events = EventSystem.current;
            if (events != null && events.currentSelectedGameObject != gameObject) events.SetSelectedGameObject(gameObject);
        }

        void StopEditing()
        {
            if (!editing) return;
            editing = false;
            onEndEdit.Invoke(text);
        }

        public override void OnSelect(BaseEventData eventData) => ActivateInputField();
        public override void OnDeselect(BaseEventData eventData) => StopEditing();
        public void OnPointerClick(PointerEventData eventData) => ActivateInputField();

        // ---- the keyboard, driven by the host ----
        /// <summary>Host: types the characters (starting an edit), each if the validation takes it, up to characterLimit;
        /// a newline in a single-line field is Enter.</summary>
        public void Type(string chars)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!editing) ActivateInputField();
            foreach (char c in chars)
            {
                if (c == '\n' && lineType == LineType.SingleLine) { Submit(); return; }
                if (characterLimit > 0 && text.Length >= characterLimit) return;
                if (Accepts(c)) text += c;
            }
        }

        /// <summary>Host: the Enter key, which ends the edit.</summary>
        public void Submit()
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!editing) ActivateInputField();
            StopEditing();
        }

        /// <summary>Host: a click elsewhere, which ends the edit and drops the selection.</summary>
        public void EndEdit()
        {
            EventSystem events = EventSystem.current;
            if (!editing && (events == null || events.currentSelectedGameObject != gameObject)) ActivateInputField();
            if (events != null && events.currentSelectedGameObject == gameObject) events.SetSelectedGameObject(null);
            else StopEditing();
        }

        /// <summary>Whether the character may follow the text: digits, a minus sign only first, one decimal point (or comma) in a decimal.</summary>
        bool Accepts(char c)
        {
            if (characterValidation == CharacterValidation.None || char.IsDigit(c)) return true;
            if (c == '-') return text.Length == 0;
            return characterValidation == CharacterValidation.Decimal && (c == '.' || c == ',') && text.IndexOfAny(new[] { '.', ',' }) < 0;
        }
    }
}
