/*
 * Static helpers shared by ghosts: checks whether the player is near, optionally while holding or
 * grabbing an item, gizmo drawing, and alpha fades. The fade methods keep a caller-owned alpha
 * between 0 and 1 and move it toward the target at cFadeSpeed per unit of KuuTime.Dt. They show it
 * either as sprite colour alpha or as the _NoiseProgress material value, and the Reset variants
 * jump straight to the end value.
 */
using UnityEngine;
using KuuLibrary;

public static class GhostUtil
{
  /// <summary>
  /// Alpha change per unit of KuuTime.Dt, so a full fade takes 0.5 of those units.
  /// </summary>
  public const float cFadeSpeed = 2;


  public static bool CalcIsItemBring(Ghost self, HoldableObject item)
  {
    // An inactive item counts as not brought, even while the player holds it.
    if (!item.gameObject.activeInHierarchy)
      return false;

    if (!Player.Instance.IsHoldObj(item))
      return false;

    return CalcIsPlayerNear(self);
  }
  public static bool CalcIsItemBring<T>(Ghost self) where T : HoldableObject
  {
    if (!Player.Instance.IsHoldObj<T>())
      return false;

    return CalcIsPlayerNear(self);
  }

  public static bool CalcIsItemBringGrab(Ghost self, GrabObject item)
  {
    if (!item.gameObject.activeInHierarchy)
      return false;

    if (!Player.Instance.IsGrabObj(item))
      return false;

    return CalcIsPlayerNear(self);
  }

  public static bool CalcIsPlayerNear(Component self)
  {
    return ActorUtil.CalcIsNear(Player.Instance, self);
  }
  public static bool CalcIsPlayerTooNear(Component self)
  {
    return ActorUtil.CalcIsTooNear(Player.Instance, self);
  }


  public static void DrawGizmoNearCheckSize(Component self)
  {
    ActorUtil.DrawGizmoNearCheckSize(self);
  }
  public static void DrawGizmoTooNearCheckSize(Component self)
  {
    ActorUtil.DrawGizmoTooNearCheckSize(self);
  }

  /// <summary>
  /// フェードの制御が終了しているかどうか
  /// </summary>
  public static bool IsEndCtrlAlpha(float alpha, bool visible)
  {
    // True only at an exact end: 1 when visible, 0 when hidden; the clamp in the Ctrl methods
    // makes both values reachable.
    return visible && alpha == 1 || !visible && alpha == 0;
  }

  /// <summary>
  /// 実体の有無でAlphaをリセット
  /// </summary>
  public static void ResetAlpha(
    ref float alpha,
    bool exist,
    params SpriteRenderer[] renderers
  )
  {
    float todest = exist ? 1 : 0;

    foreach (SpriteRenderer renderer in renderers)
    {
      // The colour is set to white, so any tint on the renderers is replaced.
      renderer.color = new Color(1, 1, 1, todest);
    }

    alpha = todest;
  }
  /// <summary>
  /// 実体の有無で、Alphaを制御
  /// </summary>
  public static bool CtrlAlpha(
    ref float alpha,
    bool exist,
    params SpriteRenderer[] renderers
  )
  {
    //フェードを進める
    float to_alpha = alpha + ((exist ? 1f : -1f) * (cFadeSpeed * KuuTime.Dt));
    // Example: alpha 0.5 with exist true and Dt 0.1 gives 0.7, while 0.95 would give 1.15 and is
    // clamped to 1.
    to_alpha = Mathf.Clamp(to_alpha, 0, 1f);

    // Renderers are still updated when alpha is already at its end, and the false return then
    // tells the caller the fade is done.
    bool is_changed = !(to_alpha == alpha);

    foreach (SpriteRenderer renderer in renderers)
    {
      //フェードを適用
      renderer.color = new Color(
        1,
        1,
        1,
        Mathf.SmoothStep(0, 1, to_alpha)
      );
    }

    if (!is_changed)
      return false;

    alpha = to_alpha;

    return true;
  }

  /// <summary>
  /// 実体の有無でAlphaをリセット
  /// </summary>
  public static void ResetNoiseAlpha(
    ref float alpha,
    bool visible,
    params SpriteRenderer[] renderers
  )
  {
    float todest = visible ? 1 : 0;

    foreach (SpriteRenderer renderer in renderers)
    {
      // The noise value is the inverse of visibility: 0 when fully visible, 1 when hidden. Reading
      // renderer.material gives each renderer its own material instance.
      renderer.material.SetFloat("_NoiseProgress", 1 - todest);
    }

    alpha = todest;
  }
  /// <summary>
  /// 実体の有無で、Alphaを制御
  /// </summary>
  public static bool CtrlNoiseAlpha(
    ref float alpha,
    bool visible,
    params SpriteRenderer[] renderers
  )
  {
    //フェードを進める
    float to_alpha = alpha + ((visible ? 1f : -1f) * (cFadeSpeed * KuuTime.Dt));
    to_alpha = Mathf.Clamp(to_alpha, 0, 1f);

    bool is_changed = !(to_alpha == alpha);

    foreach (SpriteRenderer renderer in renderers)
    {
      // Unlike CtrlAlpha, the noise value follows alpha linearly, with no SmoothStep.
      renderer.material.SetFloat("_NoiseProgress", 1 - to_alpha);
    }

    if (!is_changed)
      return false;

    alpha = to_alpha;

    return true;
  }



  /// <summary>
  /// 実体の有無でAlphaをリセット
  /// </summary>
  public static void ResetAlpha(
    ref SpriteRenderer renderer,
    ref float alpha,
    bool exist
  )
  {
    // Wraps the single renderer in an array for the params overload.
    ResetAlpha(ref alpha, exist, new[] { renderer });
  }
  /// <summary>
  /// 実体の有無で、Alphaを制御
  /// </summary>
  public static bool CtrlAlpha(
    ref SpriteRenderer renderer,
    ref float alpha,
    bool exist
  )
  {
    return CtrlAlpha(ref alpha, exist, new[] { renderer });
  }
  /// <summary>
  /// 実体の有無でAlphaをリセット
  /// </summary>
  public static void ResetNoiseAlpha(
    ref SpriteRenderer renderer,
    ref float alpha,
    bool visible
  )
  {
    ResetNoiseAlpha(ref alpha, visible, new[] { renderer });
  }
  /// <summary>
  /// 実体の有無で、Alphaを制御
  /// </summary>
  public static bool CtrlNoiseAlpha(
    ref SpriteRenderer renderer,
    ref float alpha,
    bool visible
  )
  {
    return CtrlNoiseAlpha(ref alpha, visible, new[] { renderer });
  }

}
