// NovelMessage: a process's message output: shows the selected view's window, types a line, waits for Submit.
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using UnityEngine;
using Soldanex.Core.NovelEngine;

namespace Kuu.Core.NovelEngine
{
    /// <summary>
    /// Each process has its own NovelMessage and presenter. mShown records the windows it opened,
    /// so the next ShowMessage or DoHideWindow can close them.
    /// </summary>
    public class NovelMessage
    {
        // Seconds a character takes to appear.
        const float cTimePerChar = 0.04f;

        // The views whose window this process has shown.
        readonly List<IKuuNovelMessageView> mShown = new List<IKuuNovelMessageView>();

        public IKuuNovelMessagePresenter Presenter { get; }

        internal NovelMessage(IKuuNovelMessagePresenter presenter)
        {
            Presenter = presenter;
        }

        public UniTask DoHideWindow(Dictionary<string, string> attr)
        {
            // Copied and cleared first, so the hides run on a snapshot and mShown is already empty
            // while they are awaited.
            var views = mShown.ToList();
            mShown.Clear();
            return UniTask.WhenAll(views.Select(HideWindow));
        }

        internal async UniTask ShowMessage(KuuNovelText text, Func<bool> stop)
        {
            var view = Presenter.SelectedView;
            if (view == null)
            {
                KuuNovel.LogError("no message view for: " + text.NoTagText);
                return;
            }
            // One window a process: another view of this process is hidden first.
            foreach (var v in mShown.Where(v => v != view).ToList())
            {
                mShown.Remove(v);
                await HideWindow(v);
            }
            // A window this process already shows is not shown again, so consecutive lines in one
            // view skip the show step.
            if (!mShown.Contains(view))
            {
                mShown.Add(view);
                await ShowWindow(view);
            }
            // The first update has RefreshWindow true and nothing visible, so the view lays out
            // the whole line before typing starts.
            await view.UpdateViewAsync(new KuuNovelMessageViewModel(text, true, 0, 0));
            int len = text.NoTagText.Length, count = 0;
            float time = 0;
            while (count < len)
            {
                await UniTask.Yield();
                if (stop()) return;
                time += Time.deltaTime;
                // Submit during typing jumps to the full line. Otherwise the count follows elapsed
                // time: 0.1 s gives 0.1 / 0.04 = 2.5, truncated to 2 characters.
                int n = MyInput.gi().GetSubmitDown() ? len : Mathf.Min(len, (int)(time / cTimePerChar));
                // The view is updated only when the visible count changes.
                if (n == count) continue;
                count = n;
                view.UpdateView(new KuuNovelMessageViewModel(text, false, count, time));
            }
            // Yields a frame first, so the Submit that completed the typing does not also end the
            // line.
            do
            {
                await UniTask.Yield();
                if (stop()) return;
            }
            while (!MyInput.gi().GetSubmitDown());
        }

        static async UniTask ShowWindow(IKuuNovelMessageView view)
        {
            var window = view.Window;
            window.gameObject.SetActive(true);
            var kui = window.GetComponent<KuiComponent>();
            // Show is awaited only when the window's KuiComponent is not visible yet. A window
            // without one is only activated.
            if (kui != null && !kui.IsVisible()) await kui.ShowTs();
        }

        static async UniTask HideWindow(IKuuNovelMessageView view)
        {
            (view as SoldanexTMPNovelMessageView)?.ClearTweens();
            var window = view.Window;
            var kui = window.GetComponent<KuiComponent>();
            if (kui != null) await kui.HideTs();
            else window.gameObject.SetActive(false);
        }
    }
}
