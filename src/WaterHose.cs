/*
 * Controls a garden hose whose head lies on the ground until the player picks it up. Touching
 * takes the head when the player's hands are free, or puts it back when the player holds it. A
 * looping water sound plays while the head is out. Local offsets set in the inspector are turned
 * into world X positions for the head to use.
 */
using UniRx.Async;
using UnityEngine;

public class WaterHose : TouchCollectObjBase
{
	public SpriteRenderer mHoseHeadGround;
	public WaterHoseHead mHoseHead;

	public float mRange;
	
	public float mFlipPosLeft;
	public float mFlipPosRight;
	public float mMinX;
	public float mMaxX;
	public Vector3 mHoseBaseAnchor;

	private AudioSource mWaterHoseSe;

	protected override void Awake()
	{
		base.Awake();
		AppendLockOnSprite(mHoseHeadGround);
	}

	public override bool InitCache()
	{
		base.InitCache();
		// Binding by child name here replaces anything assigned to these public fields in the
		// inspector.
		mHoseHeadGround = this.GetChild<SpriteRenderer>("HoseHeadGround");
		mHoseHead = this.GetChild<WaterHoseHead>("WaterHose");
		return true;
	}

	public override void DoTouchAction()
	{
		CollectAndReaction();

		// Putting back is checked first, because holding the head already counts as holding
		// something and would fail the free-hands test.
		if(Player.Instance.IsHoldObj(mHoseHead))
		{
			PutHead();
		}
		else if(!Player.Instance.IsHoldOrGrabAny())
		{
			TakeHead();
		}
	}

	public void TakeHead()
	{
		mHoseHead.gameObject.SetActive(true);
		mHoseHeadGround.gameObject.SetActive(false);
		Player.Instance.HoldObj(mHoseHead);

		// The stored source keeps a second touch from starting a second loop on top of the first.
		if(mWaterHoseSe == null)
		{
			mWaterHoseSe = AudioManager.gi().Play2dSeLoop(SeList.faucet_water_loop, 1.0f, 1.0f);
		}
	}

	private void PutHead()
	{
		// This only starts the unhold task; the head is hidden, reparented and the sound stopped
		// in PutHeadCommon.
		Player.Instance.TaskUnHoldObjToStage(mHoseHead).Forget();
	}

	public void PutHeadCommon()
	{
		mHoseHead.transform.parent = transform;
		mHoseHead.gameObject.SetActive(false);
		mHoseHeadGround.gameObject.SetActive(true);
		// The head's sections are stored only after it has been reparented and hidden.
		mHoseHead.StoreSections();

		if(mWaterHoseSe != null)
		{
			mWaterHoseSe.Stop();
			mWaterHoseSe = null;
		}
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		
		Gizmos.color = Color.blue;
		KuuGizmos.DrawLocalWireSphere(transform, mFlipPosLeft * Vector3.right, 2.0f);
		KuuGizmos.DrawLocalWireSphere(transform, mFlipPosRight * Vector3.right, 2.0f);

		Gizmos.color = Color.blue;
		KuuGizmos.DrawLocalLine(transform, mMinX * Vector3.right, mMaxX * Vector3.right);

		Gizmos.color = Color.magenta;
		KuuGizmos.DrawLocalWireSphere(transform, mHoseBaseAnchor, 2.0f);
	}

	public override bool CanTouchWhenHold()
	{
		return true;
	}

	public void GetFlipPosXes(out float left_pos, out float right_pos)
	{
		// With an unrotated, unscaled hose at world X 10 and mFlipPosLeft set to -3, left_pos
		// comes out as 7.
		left_pos = transform.TransformPoint(mFlipPosLeft * Vector3.right).x;
		right_pos = transform.TransformPoint(mFlipPosRight * Vector3.right).x;
	}

	public void GetMinMaxXes(out float min, out float max)
	{
		min = transform.TransformPoint(mMinX * Vector3.right).x;
		max = transform.TransformPoint(mMaxX * Vector3.right).x;
	}

	public Vector3 GetBaseAnchor()
	{
		return transform.TransformPoint(mHoseBaseAnchor);
	}
}
