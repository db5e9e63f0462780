// KuuNovelMessageViewModel: what a message view shows now: the text, how much of it is typed, a new window or not.
namespace Kuu.Core.NovelEngine
{
    public class KuuNovelMessageViewModel
    {
        public KuuNovelText Text { get; }

        // True on the first update of a message: the view lays its window out for it.
        public bool RefreshWindow { get; }

        internal int VisibleCount { get; }
        internal float TimeAfterRefresh { get; }

        internal KuuNovelMessageViewModel(KuuNovelText text, bool refreshWindow, int visibleCount, float timeAfterRefresh)
        {
            Text = text;
            RefreshWindow = refreshWindow;
            VisibleCount = visibleCount;
            TimeAfterRefresh = timeAfterRefresh;
        }
    }
}
