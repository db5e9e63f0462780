// KuuTMPNovelMessageView: the Kuu name of the TextMeshPro message view (the game's views derive from it).
using Soldanex.Core.NovelEngine;

namespace Kuu.Core.NovelEngine
{
    public class KuuTMPNovelMessageView : SoldanexTMPNovelMessageView, IKuuNovelMessageView
    {
    }
}
