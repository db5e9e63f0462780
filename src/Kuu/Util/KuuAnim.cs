// Animator helpers on layer 0: which state plays, whether it ended, waits on one-time clips.
using UniRx.Async;
using UnityEngine;

public static class KuuAnim
{
    public static AnimationClip FindClip(Animator anim, string name)
    {
        var ctrl = anim.runtimeAnimatorController;
        if (ctrl != null)
            foreach (var clip in ctrl.animationClips)
                if (clip != null && clip.name == name) return clip;
        Debug.LogError($"clip [{name}] not found", anim);
        return null;
    }

    // The clip of the current state (state and clip share a name), or null.
    static AnimationClip CurrentClip(Animator anim, AnimatorStateInfo info)
    {
        var ctrl = anim.runtimeAnimatorController;
        if (ctrl != null)
            foreach (var clip in ctrl.animationClips)
                if (clip != null && info.IsName(clip.name)) return clip;
        return null;
    }

    public static bool IsPlayAnim(this Animator anim, string name) => anim.GetCurrentAnimatorStateInfo(0).IsName(name);

    public static bool IsEndAnim(Animator anim, string name)
    {
        var info = anim.GetCurrentAnimatorStateInfo(0);
        return info.IsName(name) && info.normalizedTime >= 1f;
    }

    public static bool IsPlayAndNotEndAnim(Animator anim, string name)
    {
        var info = anim.GetCurrentAnimatorStateInfo(0);
        return info.IsName(name) && info.normalizedTime < 1f;
    }

    // The current state plays a clip that does not loop.
    public static bool IsPlayOneTime(Animator anim)
    {
        var clip = CurrentClip(anim, anim.GetCurrentAnimatorStateInfo(0));
        return clip != null && !clip.isLooping;
    }

    // Until the named state has ended or another state plays.
    public static UniTask WaitAnim(Animator anim, string name) => UniTask.WaitUntil(() => anim == null || !IsPlayAndNotEndAnim(anim, name));

    public static async UniTask PlayAndWaitAnim(Animator anim, string name)
    {
        anim.Play(name);
        await UniTask.Yield();
        await WaitAnim(anim, name);
    }

    // Until the current one-time clip reaches its end (at once for loops and clip-less states).
    public static UniTask WaitOneTime(Animator anim) => UniTask.WaitUntil(() =>
        anim == null || !IsPlayOneTime(anim) || anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
}

public static class SoldanexAnim
{
    public static bool IsPlayOneTime(Animator anim) => KuuAnim.IsPlayOneTime(anim);
    public static UniTask WaitOneTime(Animator anim) => KuuAnim.WaitOneTime(anim);
}
