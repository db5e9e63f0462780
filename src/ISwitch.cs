using UniRx.Async;

/// <summary>
/// Opens its gates when activated.
/// </summary>
public interface ISwitch
{
    void Activate();
    UniTask ActivateAsync();
    void Deactivate();
    bool IsActivated();
}

public interface IToggleSwitch
{
    void Toggle();
}
