/*
 * Abstract CacheBehaviour base declaring the IGate members for subclasses to implement.
 */
using UniRx.Async;

public abstract class GateBase : CacheBehaviour, IGate
{
    public abstract bool IsOpen();
    public abstract UniTask Open();
    public abstract UniTask Close();
    public abstract void OpenNoReaction();
    public abstract void CloseNoReaction();
}
