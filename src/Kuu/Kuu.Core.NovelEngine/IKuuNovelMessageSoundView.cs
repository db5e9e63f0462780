// IKuuNovelMessageSoundView: a message view that can also voice its lines (marker for views with an AudioSource).
namespace Kuu.Core.NovelEngine
{
    public interface IKuuNovelMessageSoundView : IKuuNovelMessageView
    {
    }
}
