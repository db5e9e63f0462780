/*
 * Card with stamp child sprites gathered in InitCache. Awake hides every stamp and adds them to
 * the lock-on sprites, and collecting a stamp shows it.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class StampCard : HoldableObject
{
	[SerializeField]
	SpriteRenderer[] mStamps = default;

	public override bool InitCache()
	{
		mStamps = this.GetIdxChilds<SpriteRenderer>( "Stamp{0}", 3 );
		return base.InitCache();
	}

	protected override void Awake()
	{
		base.Awake();


		foreach (var stamp in mStamps)
		{
			stamp.gameObject.SetActive(false);
		}

		AppendLockOnSprites( mStamps );
	}

	public bool IsCollectStamp(int idx)
	{
		return mStamps[idx].gameObject.activeSelf;
	}

	public void CollectStamp(int idx)
	{
		if (!mStamps[idx].gameObject.activeSelf)
		{
			mStamps[idx].gameObject.SetActive(true);
		}
		else
		{
			// Collecting a stamp that is already shown only logs a warning.
			Debug.LogWarningFormat(this, $"取得済みのスタンプ[{idx}]を取得しようとしました" );
		}
	}

	public bool IsStampCompleted()
	{
		// True when every stamp is shown; All also returns true for an empty array.
		return mStamps.All(x => x.gameObject.activeSelf);
	}
}
