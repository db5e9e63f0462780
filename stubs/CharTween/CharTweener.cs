// Stand-in for CharTween's CharTweener: keeps a color per character of a text and tweens it.
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace CharTween
{
    public class CharTweener : MonoBehaviour
    {
        readonly Dictionary<int, Color> mColors = new Dictionary<int, Color>();

        // A character never set is white.
        public Color GetColor(int charIndex) => mColors.TryGetValue(charIndex, out var c) ? c : Color.white;

        public void SetColor(int charIndex, Color color) => mColors[charIndex] = color;

        public Tweener DOColor(int charIndex, Color endValue, float duration)
            => TweenRunner.ColorTo(this, () => GetColor(charIndex), c => SetColor(charIndex, c), endValue, duration);
    }
}
