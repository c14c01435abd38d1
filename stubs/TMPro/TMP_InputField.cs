// Stand-in for TextMesh Pro's TMP_InputField: keeps its text, shows it in its text component, fires its events
// (value changed, select, deselect, end edit, submit) as TMP does. The host types with Type, presses Enter with
// Submit and clicks away with EndEdit.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum InputType { Standard, AutoCorrect, Password }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        [SerializeField] ContentType m_ContentType;
        [SerializeField] CharacterValidation m_CharacterValidation;
        [field: SerializeField] public TMP_Text textComponent { get; set; }
        [field: SerializeField] public Graphic placeholder { get; set; }
        [field: SerializeField] public int characterLimit { get; set; }
        [field: SerializeField] public LineType lineType { get; set; }
        [field: SerializeField] public InputType inputType { get; set; }
        [field: SerializeField] public bool readOnly { get; set; }
        [field: SerializeField] public bool restoreOriginalTextOnEscape { get; set; } = true;
        [field: SerializeField] public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        [field: SerializeField] public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        [field: SerializeField] public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        [field: SerializeField] public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        [field: SerializeField] public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        bool allowInput;
        string originalText = "";
        public bool isFocused => allowInput;
        public int caretPosition { get; set; }

        public string text { get => m_Text ?? ""; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        protected void SetText(string value, bool sendCallback)
        {
            if (text == value) return;
            m_Text = (value ?? "").Replace("\0", "");
            caretPosition = m_Text.Length;
            UpdateLabel();
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                switch (value)
                {
                    case ContentType.Standard: inputType = InputType.Standard; m_CharacterValidation = CharacterValidation.None; break;
                    case ContentType.Autocorrected: inputType = InputType.AutoCorrect; m_CharacterValidation = CharacterValidation.None; break;
                    case ContentType.IntegerNumber: lineType = LineType.SingleLine; inputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Integer; break;
                    case ContentType.DecimalNumber: lineType = LineType.SingleLine; inputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Decimal; break;
                    case ContentType.Alphanumeric: lineType = LineType.SingleLine; inputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Alphanumeric; break;
                    case ContentType.Name: lineType = LineType.SingleLine; inputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Name; break;
                    case ContentType.EmailAddress: lineType = LineType.SingleLine; inputType = InputType.Standard; m_CharacterValidation = CharacterValidation.EmailAddress; break;
                    case ContentType.Password: lineType = LineType.SingleLine; inputType = InputType.Password; m_CharacterValidation = CharacterValidation.None; break;
                    case ContentType.Pin: lineType = LineType.SingleLine; inputType = InputType.Password; m_CharacterValidation = CharacterValidation.Digit; break;
                }
                UpdateLabel();
            }
        }
        public CharacterValidation characterValidation
        {
            get => m_CharacterValidation;
            set { m_CharacterValidation = value; m_ContentType = ContentType.Custom; }
        }

        protected override void OnEnable() => UpdateLabel();
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

        void UpdateLabel()
        {
            if (textComponent != null) textComponent.text = inputType == InputType.Password ? new string('*', text.Length) : text;
            if (placeholder != null) placeholder.enabled = text.Length == 0;
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!allowInput) { allowInput = true; originalText = text; caretPosition = text.Length; }
            EventSystem es = EventSystem.current;
            if (es != null && !es.alreadySelecting && es.currentSelectedGameObject != gameObject) es.SetSelectedGameObject(gameObject);
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!allowInput) return;
            allowInput = false;
            onEndEdit.Invoke(text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            onDeselect.Invoke(text);
        }

        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable() && !isFocused) ActivateInputField(); }

        // ---- the keyboard, driven by the host ----
        /// <summary>Host: types characters as a user does (focusing the field, validating each, honouring characterLimit;
        /// a newline in a single-line field submits).</summary>
        public void Type(string chars)
        {
            if (!IsActive() || !IsInteractable() || readOnly) return;
            if (!isFocused) ActivateInputField();
            foreach (char ch in chars ?? "")
            {
                if (ch == '\n' && lineType != LineType.MultiLineNewline) { Submit(); return; }
                if (characterLimit > 0 && text.Length >= characterLimit) break;
                char valid = Validate(text, text.Length, ch);
                if (valid != '\0') SetText(text + valid, true);
            }
        }

        /// <summary>Host: the Backspace key.</summary>
        public void Backspace()
        {
            if (!IsActive() || !IsInteractable() || readOnly || text.Length == 0) return;
            if (!isFocused) ActivateInputField();
            SetText(text.Substring(0, text.Length - 1), true);
        }

        /// <summary>Host: the Enter key — fires onSubmit, then onEndEdit with the current text.</summary>
        public void Submit()
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) ActivateInputField();
            onSubmit.Invoke(text);
            DeactivateInputField();
        }

        /// <summary>Host: the Escape key — restores the text from before editing and ends the edit.</summary>
        public void Cancel()
        {
            if (!isFocused) return;
            if (restoreOriginalTextOnEscape) text = originalText;
            DeactivateInputField();
        }

        /// <summary>Host: clicking elsewhere — ends the edit (onEndEdit) and deselects the field (onDeselect).</summary>
        public void EndEdit()
        {
            EventSystem es = EventSystem.current;
            if (!isFocused && (es == null || es.currentSelectedGameObject != gameObject)) ActivateInputField();
            if (es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            else DeactivateInputField();
        }

        protected char Validate(string current, int pos, char ch)
        {
            switch (characterValidation)
            {
                case CharacterValidation.None: return ch;
                case CharacterValidation.Digit: return char.IsDigit(ch) ? ch : '\0';
                case CharacterValidation.Integer:
                    return char.IsDigit(ch) && !(pos == 0 && current.StartsWith("-")) ? ch : ch == '-' && pos == 0 && !current.Contains("-") ? ch : '\0';
                case CharacterValidation.Decimal:
                    if (char.IsDigit(ch)) return !(pos == 0 && current.StartsWith("-")) ? ch : '\0';
                    if (ch == '-') return pos == 0 && !current.Contains("-") ? ch : '\0';
                    return (ch == '.' || ch == ',') && current.IndexOfAny(new[] { '.', ',' }) < 0 ? ch : '\0';
                case CharacterValidation.Alphanumeric: return ch < 128 && char.IsLetterOrDigit(ch) ? ch : '\0';
                case CharacterValidation.Name: return char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-' ? ch : '\0';
                case CharacterValidation.EmailAddress: return ch < 128 && (char.IsLetterOrDigit(ch) || "@.!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0) ? ch : '\0';
                default: return ch;
            }
        }
    }
}
