/*
 * Moves the player up or down a staircase in a demo when touched. IsClimb judges direction from
 * the player's height relative to the stairs, and that decides which action input is offered, the
 * lock-on arrow, and the start and end anchors. Depth is set at the top through an extra anchor,
 * and at the bottom from the enclosing stage area.
 */
using UniRx.Async;
using UnityEngine;

public class IronStairs : TouchObjBase, IUseStartDemo
{
    [Child("AnchorDown")]
    [SerializeField]
    private Transform mAnchorDown;
    [Child("AnchorUp")]
    [SerializeField]
    private Transform mAnchorUp;
    [Child("AnchorUpDepth")]
    [SerializeField]
    private Transform mAnchorUpDepth;
    
    [Child("Handrail")]
    [SerializeField]
    private SpriteRenderer mHandrail;

    protected override void Awake()
    {
        base.Awake();

        AppendLockOnSprite(mHandrail);
        
        needLamp = false;
    }

    /// <summary>
    /// A player less than 50 units above the stairs counts as at the bottom, so up input climbs;
    /// otherwise down input descends.
    /// </summary>
    public override bool CanActionByDown() => !IsClimb();
    public override bool CanActionByUp() => IsClimb();
    public override bool CanTouchWhenHold() => true;
    protected override LockOnType GetLockOnType() => IsClimb() ? LockOnType.ArrowUp : LockOnType.ArrowDown;
    
    public override void DoTouchAction()
    {
        TaskDemoToggleStairs().Forget();
    }

    private async UniTask TaskDemoToggleStairs()
    {
        // Direction is read once at the start, so it does not flip as the player moves during the
        // demo.
        var is_climb = IsClimb();
        var is_self_right = transform.lossyScale.x > 0;
        var from = is_climb ? mAnchorDown : mAnchorUp;
        var to = is_climb ? mAnchorUp : mAnchorDown;
        
        await GameScene.Instance.StartDemo(this);
        
        // プレイヤーを目的位置に移動させる
        var chara = (ICharacterActor)Player.Instance;
        await ActorUtil.WalkToTarget(chara, from.position.x);
        // True when climbing stairs with positive x scale or descending stairs with x scale of 0
        // or below.
        var look_dir = (is_climb && is_self_right || !is_climb && !is_self_right);
        chara.LookDir(look_dir);
        // 歩いているようにモーション再生
        chara.PlayActionWalk(100.0f * KuuMath.Signf(look_dir));
        // Lerp clamps t to [0, 1], so the player ends exactly on the target anchor.
        await Task.ForNrm(2.0f, t =>
        {
            chara.UpdateStair(Vector3.Lerp(from.position, to.position, t));
        });
        if (is_climb)
        {
            chara.UpdateStair(mAnchorUpDepth.position);
        }
        
        chara.PlayActionIdle();
        
        await GameScene.Instance.EndDemo(this);

        var area = StageArea.FindInParent(this);

        // Depth is fixed from the area only after descending and after the demo has ended.
        if (!is_climb)
        {
            Player.Instance.FixDepthByArea(area);
        }
    }
    
    private bool IsClimb()
    {
        return (Player.Instance.transform.position - transform.position).y < 50;
    }

    Object IUseStartDemo.GetContext() => this;
    
    protected override void OnDrawGizmos()
    {
        if (mAnchorDown != null && mAnchorUp != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(mAnchorDown.position, mAnchorUp.position);
            Gizmos.DrawWireSphere(mAnchorDown.position, 10);
            Gizmos.DrawWireSphere(mAnchorUp.position, 10);
        }
    }
}
