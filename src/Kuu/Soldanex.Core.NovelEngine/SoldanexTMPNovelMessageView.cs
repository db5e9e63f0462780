// SoldanexTMPNovelMessageView: a message view on a TextMeshPro label: shows the typed part, tweens tagged characters.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CharTween;
using DG.Tweening;
using Kuu.Core.NovelEngine;
using TMPro;
using UniRx.Async;
using UnityEngine;

namespace Soldanex.Core.NovelEngine
{
    /// <summary>
    /// UpdateView is the entry point. When the text changes it calls Refresh, which rebuilds the
    /// label string and the tag spans. Each later call then runs, once per newly revealed
    /// character, every span handler covering that character. ClearTweens undoes those effects on
    /// the next Refresh.
    /// </summary>
    public class SoldanexTMPNovelMessageView : CacheBehaviour, ISoldanexNovelMessageView
    {
        [SerializeField] protected TextMeshProUGUI mLabel;
        // The window shown and hidden around the messages (this object when unset).
        [SerializeField] Transform mWindow;
        // Shown once the message is fully typed.
        [SerializeField] Transform mPageIndicator;

        /// <summary>
        /// Keyed by the handler's TagName, so registering a second handler with the same name
        /// replaces the first. A handler only takes effect from the next Refresh, since spans are
        /// built there.
        /// </summary>
        readonly Dictionary<string, AKuuNovelCharTweenTagHandler> mHandlers = new Dictionary<string, AKuuNovelCharTweenTagHandler>();
        /// <summary>
        /// Start is inclusive and end exclusive, both as positions in NoTagText. For example, with
        /// NoTagText "abcde", a tag opening at 2 and closing at 4 gives span [2,4), covering c and
        /// d.
        /// </summary>
        readonly List<(AKuuNovelCharTweenTagHandler handler, Dictionary<string, string> attr, int start, int end)> mSpans
            = new List<(AKuuNovelCharTweenTagHandler, Dictionary<string, string>, int, int)>();
        readonly List<Tween> mTweens = new List<Tween>();
        /// <summary>
        /// Every index a handler ran on, even when it returned no tween, so ClearTweens can recolor
        /// all of them.
        /// </summary>
        readonly HashSet<int> mTweened = new HashSet<int>();
        KuuNovelText mText;
        /// <summary>
        /// Count of characters already handed to handlers. It only grows until Refresh sets it back
        /// to 0, so a falling VisibleCount never re-runs a handler.
        /// </summary>
        int mShownCount;
        CharTweener mTweener;

        public Transform Window => mWindow != null ? mWindow : transform;

        public Transform PageIndicator => mPageIndicator;

        protected virtual Color DefaultCharColor => Color.white;

        public override bool InitCache()
        {
            bool result = base.InitCache();
            if (mLabel == null) mLabel = GetComponentInChildren<TextMeshProUGUI>();
            return result;
        }

        public void RegisterCharTweenTagHandler(AKuuNovelCharTweenTagHandler handler) => mHandlers[handler.TagName] = handler;

        public virtual void UpdateView(KuuNovelMessageViewModel viewModel)
        {
            // Refresh runs before the loop so that mShownCount and mSpans belong to the current
            // text.
            if (viewModel.RefreshWindow || viewModel.Text != mText) Refresh(viewModel.Text);
            // Example: with span [1,4) and VisibleCount going from 0 to 3 in one call, Apply runs
            // for indexes 1 and 2. Index 3 waits for a later call.
            for (; mShownCount < viewModel.VisibleCount; mShownCount++)
            {
                foreach (var span in mSpans.Where(s => s.start <= mShownCount && mShownCount < s.end))
                {
                    var tween = span.handler.Apply(span.attr, GetTweener(), mShownCount, viewModel.TimeAfterRefresh);
                    mTweened.Add(mShownCount);
                    if (tween != null) mTweens.Add(tween);
                }
            }
            mLabel.maxVisibleCharacters = viewModel.VisibleCount;
            // The indicator is shown only when every character of the tag-free text is visible.
            if (mPageIndicator != null) mPageIndicator.gameObject.SetActive(viewModel.VisibleCount >= mText.NoTagText.Length);
        }

        /// <summary>
        /// The whole update is synchronous, so the returned task is already complete.
        /// </summary>
        public virtual UniTask UpdateViewAsync(KuuNovelMessageViewModel viewModel)
        {
            UpdateView(viewModel);
            return UniTask.CompletedTask;
        }

        // Stops the tag tweens and gives the tweened characters their default color back.
        internal void ClearTweens()
        {
            foreach (var tween in mTweens) tween.Kill();
            mTweens.Clear();
            // Resets the color of tweened indexes after the tweens are killed, so a killed tween
            // cannot leave a character partly colored.
            foreach (int i in mTweened) GetTweener().SetColor(i, DefaultCharColor);
            mTweened.Clear();
        }

        // Puts a new message on the label: the registered tags become character spans, other tags stay for TMP.
        void Refresh(KuuNovelText text)
        {
            // Old tweens are cleared first, while mTweened still refers to the previous text's
            // indexes.
            ClearTweens();
            mText = text;
            mShownCount = 0;
            mSpans.Clear();
            var sb = new StringBuilder();
            var open = new List<(KuuNovelText.Tag tag, AKuuNovelCharTweenTagHandler handler)>();
            int pos = 0;
            // The text between tags is copied from NoTagText at each tag's Pos, so the tags must
            // come in Pos order.
            foreach (var tag in text.Tags)
            {
                sb.Append(text.NoTagText, pos, tag.Pos - pos);
                pos = tag.Pos;
                // A tag with no registered handler is put back as raw text, so it stays in the
                // label.
                if (!mHandlers.TryGetValue(tag.Name, out var handler)) sb.Append(tag.Raw);
                else if (!tag.IsClose) open.Add((tag, handler));
                else
                {
                    // A closing tag pairs with the latest open tag of the same name, which allows
                    // nesting. A close with no open tag is dropped, and no span is made.
                    int k = open.FindLastIndex(o => o.tag.Name == tag.Name);
                    if (k < 0) continue;
                    mSpans.Add((handler, open[k].tag.Attr, open[k].tag.Pos, tag.Pos));
                    open.RemoveAt(k);
                }
            }
            sb.Append(text.NoTagText, pos, text.NoTagText.Length - pos);
            // Tags left open run to the end of the text.
            foreach (var o in open) mSpans.Add((o.handler, o.tag.Attr, o.tag.Pos, text.NoTagText.Length));
            mLabel.text = sb.ToString();
            mLabel.color = DefaultCharColor;
            // Hides every character until UpdateView reveals them.
            mLabel.maxVisibleCharacters = 0;
        }

        /// <summary>
        /// Finds the CharTweener on the label's object once, adding one if there is none, and
        /// reuses it afterwards.
        /// </summary>
        CharTweener GetTweener()
        {
            if (mTweener == null)
            {
                mTweener = mLabel.GetComponent<CharTweener>();
                if (mTweener == null) mTweener = mLabel.gameObject.AddComponent<CharTweener>();
            }
            return mTweener;
        }
    }
}
