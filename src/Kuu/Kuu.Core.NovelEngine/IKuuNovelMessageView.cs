// IKuuNovelMessageView: a view that shows novel messages in a window.
using UniRx.Async;
using UnityEngine;

namespace Kuu.Core.NovelEngine
{
    public interface IKuuNovelMessageView
    {
        Transform Window { get; }
        void UpdateView(KuuNovelMessageViewModel viewModel);
        UniTask UpdateViewAsync(KuuNovelMessageViewModel viewModel);
    }
}
