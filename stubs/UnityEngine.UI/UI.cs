// Stand-in for UnityEngine.UI: Graphic/Image/RawImage/Text keep their values; Slider fires onValueChanged when its value changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        static Material sDefault;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        // Unlike Renderer.material, no copy is made: the shared material or the default UI one.
        public virtual Material material
        {
            get => m_Material ? m_Material : sDefault ? sDefault : sDefault = new Material((Shader)null) { name = "Default UI Material" };
            set => m_Material = value;
        }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    // preferredWidth/Height: a plain estimate from the characters and the font size.
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get; set; } = 14;
        public virtual float preferredWidth => TextEstimate.Width(m_Text, fontSize);
        public virtual float preferredHeight => TextEstimate.Height(m_Text, fontSize);
    }

    internal static class TextEstimate
    {
        // Half a font size per narrow character, a full one per CJK character; 1.2 font sizes per line.
        internal static float Width(string s, float size)
        {
            int max = 0;
            foreach (var line in (s ?? "").Split('\n')) { int w = 0; foreach (var ch in line) w += ch < 0x2E80 ? 1 : 2; max = Math.Max(max, w); }
            return max * size * 0.5f;
        }
        internal static float Height(string s, float size) => string.IsNullOrEmpty(s) ? 0 : s.Split('\n').Length * size * 1.2f;
    }

    public class Selectable : EventSystems.UIBehaviour { }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_Value;
        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public virtual float value
        {
            get => m_Value;
            set
            {
                var v = Mathf.Clamp(value, Math.Min(minValue, maxValue), Math.Max(minValue, maxValue));
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
