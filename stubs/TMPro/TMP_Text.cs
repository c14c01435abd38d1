// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshProUGUI, TextMeshPro): they keep the text and
// style set on them and draw nothing.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [field: SerializeField] public bool richText { get; set; } = true;
        [field: SerializeField] public float characterSpacing { get; set; }

        public virtual string text
        {
            get => m_text ?? "";
            set => m_text = value;
        }

        /// <summary>The text without rich-text tags (what the host shows).</summary>
        public string GetParsedText() => richText ? Regex.Replace(text, "<[^<>]*>", "") : text;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
    }
}
