using UniRx.Async;

/// <summary>
/// Something a switch opens and closes: a door, a lamp, a ghost... The NoReaction forms set the
/// state at once, as when it is restored from the save.
/// </summary>
public interface IGate
{
    UniTask Open();
    void OpenNoReaction();
    void CloseNoReaction();

    /// <summary>
    /// A gate with no closing reaction of its own simply closes.
    /// </summary>
    UniTask Close()
    {
        CloseNoReaction();
        return UniTask.CompletedTask;
    }
}
