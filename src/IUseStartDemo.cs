/// <summary>
/// Something that starts a demo through GameScene.StartDemo; the context names it in logs.
/// </summary>
public interface IUseStartDemo
{
    UnityEngine.Object GetContext();
}
