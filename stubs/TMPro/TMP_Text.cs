// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshProUGUI, TextMeshPro) and their enums and font
// asset: they keep the text and style set on them and draw nothing; preferred sizes are rough estimates.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        Midline = 4610, Capline = 8706,
    }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [field: SerializeField] public TMP_FontAsset font { get; set; }
        [field: SerializeField] public Material fontSharedMaterial { get; set; }
        [field: SerializeField] public float fontSize { get; set; } = 36;
        [field: SerializeField] public float fontSizeMin { get; set; } = 18;
        [field: SerializeField] public float fontSizeMax { get; set; } = 72;
        [field: SerializeField] public bool enableAutoSizing { get; set; }
        [field: SerializeField] public FontStyles fontStyle { get; set; }
        [field: SerializeField] public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        [field: SerializeField] public bool richText { get; set; } = true;
        [field: SerializeField] public bool enableWordWrapping { get; set; } = true;
        [field: SerializeField] public int maxVisibleCharacters { get; set; } = 99999;
        [field: SerializeField] public int maxVisibleLines { get; set; } = 99999;
        [field: SerializeField] public float characterSpacing { get; set; }
        [field: SerializeField] public float wordSpacing { get; set; }
        [field: SerializeField] public float lineSpacing { get; set; }
        [field: SerializeField] public Vector4 margin { get; set; }

        public virtual string text
        {
            get => m_text ?? "";
            set => m_text = value;
        }
        public float alpha { get => color.a; set { Color c = color; c.a = value; color = c; } }
        public Material fontMaterial { get => fontSharedMaterial ??= new Material(Shader.Find("TextMeshPro/Distance Field")); set => fontSharedMaterial = value; }

        /// <summary>The text without rich-text tags (what the host shows).</summary>
        public string GetParsedText() => richText ? Regex.Replace(text, "<[^<>]*>", "") : text;

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
        public void SetText(StringBuilder sourceText) => text = sourceText?.ToString();
        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0);
        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1);
        public void SetText(string sourceText, float arg0, float arg1, float arg2) => text = Format(sourceText, arg0, arg1, arg2);

        /// <summary>TMP's format: {n} shows argument n, {n:d} with d decimals.</summary>
        static string Format(string format, params float[] args)
            => Regex.Replace(format ?? "", @"\{(\d)(?::(\d+))?\}", m =>
            {
                int i = m.Groups[1].Value[0] - '0';
                if (i >= args.Length) return m.Value;
                return m.Groups[2].Success ? args[i].ToString("F" + m.Groups[2].Value, CultureInfo.InvariantCulture) : args[i].ToString(CultureInfo.InvariantCulture);
            });

        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }

        public float preferredWidth
            => GetParsedText().Split('\n').Select(l => l.Length).DefaultIfEmpty(0).Max() * fontSize * 0.55f + characterSpacing * Math.Max(0, text.Length - 1) * fontSize * 0.01f;
        public float preferredHeight => GetParsedText().Split('\n').Length * fontSize * (1.2f + lineSpacing * 0.01f);
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        [field: SerializeField] public int sortingOrder { get; set; }
    }
}
