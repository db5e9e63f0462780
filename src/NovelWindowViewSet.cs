/*
 * A read-only holder that keeps a base window, its message view and its page texture transform
 * together, all set in the constructor.
 */
using Kuu.Core.NovelEngine;
using UnityEngine;

public class NovelWindowViewSet
{
    public KuiComponent BaseWindow { get; }
    public IKuuNovelMessageView MessageView { get; }
    public Transform PageTexture { get; }
    
    public NovelWindowViewSet(KuiComponent baseWindow, IKuuNovelMessageView messageView, Transform pageTexture)
    {
        BaseWindow = baseWindow;
        MessageView = messageView;
        PageTexture = pageTexture;
    }
}
