// KuuDefaultNovelMessagePresenter: keeps a copy of the views and an index into them (0 at first).
using System.Collections.Generic;
using System.Linq;

namespace Kuu.Core.NovelEngine
{
    public class KuuDefaultNovelMessagePresenter : IKuuNovelMessagePresenter
    {
        readonly List<IKuuNovelMessageView> mViews = new List<IKuuNovelMessageView>();
        int mIndex;

        public IReadOnlyList<IKuuNovelMessageView> Views => mViews;

        public IKuuNovelMessageView SelectedView => mIndex >= 0 && mIndex < mViews.Count ? mViews[mIndex] : null;

        public void SetViews(IEnumerable<IKuuNovelMessageView> views)
        {
            var list = views.ToList();
            mViews.Clear();
            mViews.AddRange(list);
        }

        // May come before SetViews gives the views it points to (NovelEventer's changetalker).
        public void SelectView(int index) => mIndex = index;
    }
}
