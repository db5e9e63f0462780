// IKuuNovelMessagePresenter: the views a process may write to, and the one selected.
using System.Collections.Generic;

namespace Kuu.Core.NovelEngine
{
    public interface IKuuNovelMessagePresenter
    {
        IReadOnlyList<IKuuNovelMessageView> Views { get; }
        IKuuNovelMessageView SelectedView { get; }
        void SetViews(IEnumerable<IKuuNovelMessageView> views);
        void SelectView(int index);
    }
}
