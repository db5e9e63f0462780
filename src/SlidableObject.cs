using System.Collections.Generic;
using System.Collections;
using Constant;
using UnityEngine;

/// <summary>
/// Furniture that slides a set distance from where it started and back; it is locked while its
/// nearby spot holds an item, unless already slid.
/// </summary>
public class SlidableObject : TouchCollectObjBase
{

	[SerializeField]
	private float slideDistance;

	[SerializeField]
	private float speed;
	[SerializeField]
	private PlaceArea nearPlaceArea;

	private bool slided = false;
	private float orgPositionX;

	protected override void Awake()
	{
		base.Awake();

		orgPositionX = transform.position.x;
	}

	public override bool CanLockOn()
	{
		return base.CanLockOn() && (slided || !nearPlaceArea.IsPutAny());
	}

	public override void DoTouchAction()
	{
		// 閲覧済み状態を変化
		CollectAndReaction();

		// タッチしたらスライドする
		// A touch during a move stops it; the new move starts from where it stopped.
		StopAllCoroutines();
		if (slided)
		{
			float targetPositionX = orgPositionX;
			slided = false;

			StartCoroutine(Move(targetPositionX));
		}
		else
		{
			float targetPositionX = orgPositionX + slideDistance;
			slided = true;

			StartCoroutine(Move(targetPositionX));
		}

		Player.Instance.PlayAnimAction();
	}

	IEnumerator Move(float targetPositionX)
	{
		float fromX = transform.position.x;
		// The time is the distance over the speed: distance 100 with speed 50 gives 2 s.
		float timeMax = Mathf.Abs(targetPositionX - fromX) / speed;
		yield return KuuCr.For(this, timeMax, time =>
		{
			KuuTrans.x(transform,
			Mathf.Lerp(fromX, targetPositionX, time / timeMax)
			);
		});
	}
}
