// Stand-in for TextMeshPro's UI text: text, visible-character count, parsed text without rich-text tags, estimated preferred size.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex sTags = new Regex("<[^<>]*>");
        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public float fontSize { get; set; } = 36f;
        public string GetParsedText() => sTags.Replace(m_text, "");
        public virtual float preferredWidth => TextEstimate.Width(GetParsedText(), fontSize);
        public virtual float preferredHeight => TextEstimate.Height(GetParsedText(), fontSize);
    }

    public class TextMeshProUGUI : TMP_Text { }
}
