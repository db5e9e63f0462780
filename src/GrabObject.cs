/*
 * Base for objects the player can pick up. OnGrab parents the object under the holder, enables its
 * collider, tries to register it as collected and shows a caption or the collection monologue.
 * OnUnGrab disables the collider and parents the object back under the current stage area's layer.
 * Subclasses override the virtual hooks; by default the object is not wired and may leave its
 * area.
 */
using Constant;
using UniRx.Async;
using UnityEngine;

public class GrabObject : ActionObjBase, ICollectObj
{
    public Vector2 mGrabPosition = Vector2.zero;
    [SerializeField]
    protected string mGrabCaption;

    [SerializeField][Child("Shadow")] Transform mShadow;
    /// <summary>
    /// Enabled while held and disabled again when released.
    /// </summary>
    [SerializeField][Child("Collide", true)] BoxCollider2D mCollide;

    private bool mIsValidCollect = true;

    public override bool CanLockOn()
    {
        return base.CanLockOn();
    }

    //ロックオン中の表示テキスト
    public override eActionTips GetLockOnActionTips()
    {
        return eActionTips.Grab;
    }

    public virtual void OnGrab(Transform parent)
    {
        // Passing true keeps the object at its world position when it is attached to the holder.
        transform.SetParent(parent, true);
        
        mCollide.enabled = true;

        SingletonMonoBehaviour<GameScene>.Instance.TryCollectObj(this);

        TryShowGrabMonologue();
    }

    public virtual void OnUnGrab(ref HoldableObject next_hold)
    {
        mCollide.enabled = false;
        transform.parent = SingletonMonoBehaviour<GameScene>.Instance.CurrentStageArea.GetLayerTrans();

        // Releasing never hands another object to the caller; next_hold is always cleared.
        next_hold = null;
    }

    public virtual string GetCollectObjId()
    {
        //同一IDに重複収集を試みると失敗入れておらず、1オブジェクト毎に違うIDが必用
        return gameObject.name;
    }

    public Sprite GetCollectObjSprite()
    {
        SpriteRenderer renderer = GetComponent<SpriteRenderer>();
        if (renderer)
        {
            return renderer.sprite;
        }
        return null;
    }

    protected override void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;//枠
        SoldanexGizmos.DrawLocalWireSphere(transform, mGrabPosition, 1.0f);
        base.OnDrawGizmos();
    }

    public virtual bool IsValidCollect()
    {
        return mIsValidCollect;
    }

    public virtual void StopForGrab() { }
    public virtual bool IsWired() { return false; }
    public virtual bool IsCanExitArea() { return true; }
    /// <summary>
    /// Has meaning only in subclasses that override it; this base version throws.
    /// </summary>
    public virtual void GetWireMinMax(out float min_x, out float max_x)
    {
        throw new System.NotSupportedException();
    }

    protected bool HasGrabCaption()
    {
        return !string.IsNullOrEmpty(mGrabCaption);
    }

    private void TryShowGrabMonologue()
    {
        // A caption set on this object takes priority. Otherwise the collection monologue plays
        // only if collection is valid, and with neither nothing is shown.
        if (HasGrabCaption())
        {
            ShowTouchCaption(mGrabCaption);
        }
        else if (IsValidCollect())
        {
            SingletonMonoBehaviour<GameScene>.Instance.Monologue.PlayTextCollectObj(this);
        }
    }
}
