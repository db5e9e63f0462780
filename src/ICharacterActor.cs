using UniRx.Async;
using UnityEngine;

/// <summary>
/// A character that the novel commands can move and animate.
/// </summary>
public interface ICharacterActor
{
    void LookDir(bool isRight);
    void PlayActionIdle();
    void PlayActionWalk(float signed_speed);
    UniTask PlayAnim(string anim, bool wait_end);
    void UpdateStair(Vector3 apply_pos);
    void UpdateWalk(float apply_x);

    /// <summary>
    /// An actor with no appear animation of its own shows at once, like any other object.
    /// </summary>
    UniTask AppearAsync()
    {
        (this as Component)?.gameObject.SetActive(true);
        return UniTask.CompletedTask;
    }

    UniTask DisappearAsync()
    {
        (this as Component)?.gameObject.SetActive(false);
        return UniTask.CompletedTask;
    }
}
