// ISoldanexNovelMessageView: the Soldanex name of a novel message view.
using Kuu.Core.NovelEngine;

namespace Soldanex.Core.NovelEngine
{
    public interface ISoldanexNovelMessageView : IKuuNovelMessageView
    {
    }
}
