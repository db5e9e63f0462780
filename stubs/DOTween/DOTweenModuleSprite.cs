// Stand-in for DOTween's sprite module (global namespace, as the callers need): SpriteRenderer color/alpha tweens.
using DG.Tweening;
using UnityEngine;

public static class DOTweenModuleSprite
{
    public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        => TweenRunner.ColorTo(target, () => target.color, c => target.color = c, endValue, duration);

    public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        => TweenRunner.Float(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
}
