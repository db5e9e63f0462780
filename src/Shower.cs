/*
 * Lets the player take a shower head off its hook and put it back. Taking it shows the head, hides
 * the hanging and dropped sprites, gives the head to the player and starts a looping water sound.
 * Putting it back goes through the player's unhold-to-stage task. PutHeadCommon then re-parents
 * and hides the head, shows the dropped sprite, resizes the collider to the drop values and stops
 * the loop. The getters and gizmos expose the hose range and base anchor.
 */
using UnityEngine;
using Constant;
using UniRx.Async;

public class Shower : TouchCollectObjBase
{
	[SerializeField, Child("HeadHang", isAdditionalChild: true)]
	private SpriteRenderer mHeadHang = null;
	[SerializeField, Child("HeadDrop", isAdditionalChild: true)]
	private SpriteRenderer mHeadDrop = null;
	[SerializeField, Child("Head", isAdditionalChild: true)]
	private ShowerHead mHead = null;

	public float mRange;
	public float mMinX;
	public float mMaxX;
	public Vector3 mHoseBaseAnchor;

	private AudioSource mWaterHoseSe;
	// つないでるときのコライダのオフセットとサイズ
	public Vector2 mDropColliderOffset;
	public Vector2 mDropColliderSize;

    public override bool CanLockOn()
    {
        // Refused while the player holds this shower's own head.
        return base.CanLockOn() &&
            Player.Instance.IsHoldObj(mHead) == false;
    }

    protected override void Awake()
    {
        base.Awake();
		// The hanging and dropped sprites are highlighted along with the base when targeted.
		AppendLockOnSprites(mHeadHang, mHeadDrop);
    }

    public override void DoTouchAction()
    {
        CollectAndReaction();
        if (Player.Instance.IsHoldObj(mHead))
        {
            PutHead();
        }
		else if (Player.Instance.IsHoldOrGrabAny() == false)
		{
			TakeHead();
		}
    }

	public void TakeHead()
	{
		mHead.gameObject.SetActive(true);
		mHeadHang.gameObject.SetActive(false);
		mHeadDrop.gameObject.SetActive(false);

		Player.Instance.HoldObj(mHead);

		// The null check keeps to one loop even if TakeHead runs again; PutHeadCommon stops the
		// loop and clears it.
		if (mWaterHoseSe == null) {
			mWaterHoseSe = AudioManager.gi().Play2dSeLoop(SeList.Se_SprayWater, 1f, 1f);
		}
	}

	private void PutHead()
	{
		Player.Instance.TaskUnHoldObjToStage(mHead).Forget();
	}

	public void PutHeadCommon()
	{
		mHead.transform.parent = this.transform;
		mHead.gameObject.SetActive(false);
		mHead.StoreSections();

		mHeadHang.gameObject.SetActive(false);
		mHeadDrop.gameObject.SetActive(true);

		// Requires mCollider to be a BoxCollider2D, because the as cast yields null for any other
		// type.
		var boxCollider = (mCollider as BoxCollider2D);
		boxCollider.size = mDropColliderSize;
		boxCollider.offset = mDropColliderOffset;

		if (mWaterHoseSe != null) {
			mWaterHoseSe.Stop();
			mWaterHoseSe = null;
		}
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		Gizmos.color = Color.blue;

		KuuGizmos.DrawLocalLine(transform,
			mMinX * Vector3.right, mMaxX * Vector3.right
		);

		Gizmos.color = Color.magenta;
		KuuGizmos.DrawLocalWireSphere(transform, mHoseBaseAnchor, 2f);

		// デフォルト以外の擬似当たり判定
		base.OnDrawGizmos();
		Gizmos.color = new Color(0f, 0.6f, 0, 1f);
		// Previews, in local space, the collider box that PutHeadCommon applies.
		var adjustColliderBound = new Bounds(mDropColliderOffset, mDropColliderSize);
		KuuGizmos.DrawLocalBounds(transform, adjustColliderBound);
	}

	public override bool CanTouchWhenHold()
	{
		return true;
	}

	// 座標などを扱いやすくする
	public void GetMinMaxXes(out float min, out float max)
	{
		// Maps local x offsets along the object's right axis to world x. With no rotation or
		// scale, a shower at x = 100 with mMinX = -20 gives min = 80.
		min = transform.TransformPoint(
			mMinX * Vector3.right
		).x;

		max = transform.TransformPoint(
			mMaxX * Vector3.right
		).x;
	}

	public Vector3 GetBaseAnchor()
	{
		return transform.TransformPoint(mHoseBaseAnchor);
	}
}
