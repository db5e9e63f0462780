// AKuuNovelCharTweenTagHandler: an inline tag (<TagName key=value>..</TagName>) that tweens each character it holds.
using System.Collections.Generic;
using CharTween;
using DG.Tweening;

namespace Kuu.Core.NovelEngine
{
    public abstract class AKuuNovelCharTweenTagHandler
    {
        public abstract string TagName { get; }

        protected abstract void ResetToDefault();

        protected abstract void ParseAttribute(string key, string value);

        protected abstract Tween ApplyToChar(CharTweener tweener, int charIndex, float timeAfterRefresh);

        // The tag's attributes are applied afresh for each character (one handler serves every view).
        internal Tween Apply(Dictionary<string, string> attr, CharTweener tweener, int charIndex, float timeAfterRefresh)
        {
            ResetToDefault();
            foreach (var kv in attr) ParseAttribute(kv.Key, kv.Value);
            return ApplyToChar(tweener, charIndex, timeAfterRefresh);
        }
    }
}
