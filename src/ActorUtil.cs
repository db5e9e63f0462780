/*
 * Helpers that move and place character actors. Three frame-step methods move a character toward a
 * target along x, along y or along a vector, and pass the per-frame allowance speed * KuuTime.Dt
 * to KuuMath.LimitAbs to get each step. WalkToTarget instead plays a whole walk as one awaited
 * tween. The proximity checks compare a component's position with another position using one of
 * two fixed boxes. The area methods reparent a transform into a stage area's default layer. The
 * rest size a box collider from a sprite and test whether a collider sits behind a given cover.
 */
using UnityEngine;
using UnityEngine.Playables;
using UniRx.Async;

public static class ActorUtil
{
    /// <summary>
    /// キャラ歩き制御　lateUpdate内でやる
    /// </summary>
    /// <param name="chara">歩きを制御するキャラ</param>
    /// <param name="target_x">目標座標</param>
    /// <param name="speed">移動速度</param>
    /// <returns>今回移動したベクトル</returns>
    public static float CtrlWalkToTarget(ICharacterActor chara, float target_x, float speed = 20.0f)
    {
        // chara must derive from MonoBehaviour; otherwise the as-cast yields null and reading
        // transform throws.
        var trans = (chara as MonoBehaviour).transform;
        float xm = target_x - trans.position.x;
        // The remaining x distance and the allowance speed * KuuTime.Dt go to KuuMath.LimitAbs;
        // its result is the step that is applied.
        xm = KuuMath.LimitAbs(xm, speed * KuuTime.Dt);
        chara.UpdateWalk(trans.position.x + xm);
        // The value returned is the applied step times 60, not the step itself; for example, a
        // step of 0.5 returns 30.
        return xm*60;
    }

    /// <summary>
    /// キャラ歩き制御　lateUpdate内でやる
    /// </summary>
    /// <param name="chara">歩きを制御するキャラ</param>
    /// <param name="target_y">目標座標</param>
    /// <param name="speed">移動速度</param>
    /// <returns>今回移動したベクトル</returns>
    public static float CtrlClimbToTarget(ICharacterActor chara, float target_y, float speed = 20.0f)
    {
        var trans = (chara as MonoBehaviour).transform;
        float ym = target_y - trans.position.y;
        ym = KuuMath.LimitAbs(ym, speed * KuuTime.Dt);
        // The vertical step is written straight to the transform's y; unlike the walk methods,
        // UpdateWalk is not called.
        KuuTrans.y(trans, trans.position.y + ym);
        return ym*60;
    }

    /// <summary>
    /// キャラ歩き制御ベクトル　lateUpdate内でやる
    /// </summary>
    public static Vector3 CtrlWalkToTargetVec(ICharacterActor chara, Vector3 target, float speed = 20.0f)
    {
        var trans = (chara as MonoBehaviour).transform;
        Vector3 move_mag = target - trans.position;
        // The distance goes through KuuMath.LimitAbs, and the result is multiplied by the unit
        // direction. Once the target is reached, Unity's normalized of a zero vector is zero, so
        // the step is zero.
        move_mag = KuuMath.LimitAbs(move_mag.magnitude, speed * KuuTime.Dt) * move_mag.normalized;
        trans.position += move_mag;
        // The transform has already been moved, so UpdateWalk receives the new x.
        chara.UpdateWalk(trans.position.x);
        return move_mag*60;
    }

    /// <summary>
    /// 指定座標まで歩く
    /// </summary>
    public static async UniTask WalkToTarget(ICharacterActor character, float target_x, float speed = 20.0f, bool idle_on_end = true)
    {
        var trans = KuuComp.Get<Transform>(null, character as MonoBehaviour);

        Vector3 start_pos = trans.position;
        Vector3 end_pos = new Vector3(target_x, trans.position.y, trans.position.z);

        // Only x differs between start and end, so the duration is |dx| / speed; for example, 100
        // units at speed 20 take 5 seconds.
        float time = (end_pos - start_pos).magnitude / speed;

        // A zero distance skips the tween and goes straight to the final placement below.
        if (time > 0f)
        {
            if (character != null)
                character.PlayActionWalk(speed * Mathf.Sign(end_pos.x - start_pos.x));

            // Each callback value t is used as the Lerp factor between start and end. Without a
            // character, the transform itself is moved instead.
            await Task.ForNrm(time, (t) =>
            {
                if (character != null)
                    character.UpdateWalk(Mathf.Lerp(start_pos.x, end_pos.x, t));
                else
                    trans.position = Vector3.Lerp(start_pos, end_pos, t);
            });
        }

        if (character != null)
        {
            // The end x is set explicitly, so the walk ends exactly on target whatever t the last
            // callback received.
            character.UpdateWalk(end_pos.x);

            // Passing idle_on_end = false leaves the walk animation playing, which lets another
            // walk follow on.
            if (idle_on_end)
                character.PlayActionIdle();
        }
        else
        {
            trans.position = end_pos;
        }
    }

    /// <summary>
    /// The two boxes differ only in width, 80 for near and 40 for too near; both are 150 tall.
    /// </summary>
    static readonly Vector2 cNearCheckSize = new Vector2(80.0f, 150.0f);
    static readonly Vector2 cTooNearCheckSize = new Vector2(40.0f, 150.0f);

    // 二者が重なりすぎていないか確認するチェック
    public static bool CalcIsTooNear(Component lhs, Component rhs)
    {
        return KuuVec.IsInBoxXy(lhs.transform.position, rhs.transform.position, cTooNearCheckSize);
    }
    /// <summary>
    /// This overload tests against a raw position instead of a second component.
    /// </summary>
    public static bool CalcIsTooNear(Component lhs, Vector3 position)
    {
        return KuuVec.IsInBoxXy(lhs.transform.position, position, cTooNearCheckSize);
    }

    public static bool CalcIsNear(Component lhs, Component rhs)
    {
        return KuuVec.IsInBoxXy(lhs.transform.position, rhs.transform.position, cNearCheckSize);
    }
    public static bool CalcIsNear(Component lhs, Vector3 position)
    {
        return KuuVec.IsInBoxXy(lhs.transform.position, position, cNearCheckSize);
    }

    public static void DrawGizmoNearCheckSize(Component self)
    {
        Vector3 checkSize = cNearCheckSize;
    }

    public static void DrawGizmoTooNearCheckSize(Component self)
    {
        Vector3 checkSize = cTooNearCheckSize;
    }

    /// <summary>
    /// トランスのエリアを変更する
    /// </summary>
    /// <param name="trans">入る側</param>
    /// <param name="anchor">ドアなど</param>
    /// <param name="area_in_offset">入る位置のオフセット</param>
    /// <returns>エリアイン情報。ゲームオーバーに使う</returns>
    public static AreaInInfo ChangeAreaByAnchor(Transform trans, Transform anchor, Vector3 area_in_offset)
    {
        //切り替え先エリアの情報を取得
        AreaInInfo in_info = anchor.GetComponent<IAreaOutObj>().GetDestination().GetAreaInInfo();

        //レイヤーを取得
        var layer = in_info.mStageArea.GetDefaultLayer();

        //移動させる
        trans.gameObject.layer = layer.Layer;
        // The layer is changed before reparenting. The new parent is the transform that the area
        // gives for its default layer.
        trans.parent = in_info.mStageArea.GetLayerTrans(layer);
        // The position is set after reparenting. It is the world position that GameScene computes
        // from the area and the entry point plus offset.
        trans.position = GameScene.Instance.GetAreaCharaPosition(in_info.mStageArea, in_info.mPosition + area_in_offset);

        return in_info;//ゲームオーバーのときのリスポーン位置のために返す
    }

    // 直接座標を変更する
    public static void ChangeAreaDirect(Transform trans, StageArea area, Vector3 position)
    {
        //移動させる
        trans.gameObject.layer = area.GetDefaultLayer().Layer;
        // Unlike ChangeAreaByAnchor, the position is applied as given, with no offset and no
        // GameScene conversion.
        trans.parent = area.GetLayerTrans();
        trans.position = position;

    }

    /// <summary>
    /// Places the collider so that its centre sits half the sprite's height above the sprite's
    /// position, and gives it the sprite's world-space bounds size; for example, a 2-high sprite at
    /// the collider's own position gives offset (0, 1).
    /// </summary>
    public static void FitColliderToSprite(BoxCollider2D collider, SpriteRenderer sprite)
    {
        //地面は半分埋めたい
        collider.offset = new Vector2(0.0f, sprite.bounds.size.y * 0.5f) + (Vector2)(sprite.transform.position - collider.transform.position);
        collider.size = sprite.bounds.size;
    }


    public static bool CalcIsHideByCover(Collider2D hide_obj, ActionObjBase cover)
    {
        // At most 32 overlapping colliders are read; any beyond that are not examined.
        var overlaps = new Collider2D[32];
        // Triggers are included, so a cover that has only a trigger collider still counts.
        var filter = new ContactFilter2D() { useTriggers = true };
        int count = hide_obj.OverlapCollider(filter, overlaps);
        for (int i = 0; i < count; i++)
        {
            var action_obj = overlaps[i].GetComponent<ActionObjBase>();
            if (action_obj)
            {
                if (action_obj == cover)
                {
                    // The cover hides the object only when it also has a smaller z than the hidden
                    // object. Overlapping alone is not enough.
                    if (action_obj.transform.position.z < hide_obj.transform.position.z)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
