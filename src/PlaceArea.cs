/*
 * Holds at most one holdable object in mPutObj and decides from the player's hands whether the
 * area can be targeted. On Init and on enable it adopts an active HoldableObject found in its
 * children, so objects already placed in the scene start out registered. While something is
 * placed, lock-on is forwarded to that object and TryGetLockProxy returns it, so interaction goes
 * to the object rather than the area.
 */
using Constant;
using CountDown;
using KuuLibrary;
using UnityEngine;

public class PlaceArea : ActionObjBase
{
	HoldableObject mPutObj;

	public bool mIsHighPlace;

	public HoldableObject mRequireItem;

	protected override LockOnType GetLockOnType()
	{
		if (IsCanAssemble())
		{
			return LockOnType.Combination;
		}

		return base.GetLockOnType();
	}

	private bool IsCanAssemble()
	{
		return mRequireItem != null && Player.Instance.IsHoldObj(mRequireItem);
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (IsCanAssemble() == false)
		{
			return eActionTips.Place;
		}

		return eActionTips.Assemble;
	}

	public void Init()
	{
		RefleshTargetObject();
	}

	void OnEnable()
	{
		RefleshTargetObject();
	}

	public override bool CanLockOn()
	{
		if (base.CanLockOn() == false)
		{
			return false;
		}

		// Grabbing allows only an empty area. Holding allows only an empty area and an item that
		// permits placing. Empty-handed allows only an occupied area, for taking the item off.
		if (Player.Instance.IsGrabAny())
		{
			// つかんでるとき
			return mPutObj == null;
		}

		if (Player.Instance.IsHoldAny())
		{
			// 持ってるとき
			return mPutObj == null &&
				Player.Instance.GetHoldObj<HoldableObject>().CanPutToPlaceArea;
		}

		// 何も持ってないとき
		return mPutObj != null;
	}

	public void PutObject(HoldableObject holdable)
	{
		// Replaces the reference without informing any earlier object; placing through lock-on
		// only happens on an empty area.
		mPutObj = holdable;
		mPutObj.OnStartPlaceArea();
		mPutObj.OnUnHold(this.transform, this.transform.position, gameObject.layer, false);
	}

	public void OnTakeObject()
	{
		mPutObj = null;
	}

	public bool IsPutObj(HoldableObject holdable)
	{
		return mPutObj == holdable;
	}

	public bool IsPutAny()
	{
		return mPutObj != null;
	}

	public bool IsPutObjByName(string holdable_name)
	{
		// An exact GameObject name match, and false when nothing is placed.
		return IsPutAny() && mPutObj.gameObject.name == holdable_name;
	}

	public T TryGetPutObj<T>() where T : HoldableObject
	{
		if (mPutObj != null && mPutObj is T)
		{
			return mPutObj as T;
		}
		return null;
	}

	private void RefleshTargetObject()
	{
		// Only the first HoldableObject found is adopted, and an inactive one leaves the area
		// empty.
		var holdable_object = GetComponentInChildren<HoldableObject>();

		if (holdable_object && holdable_object.gameObject.activeSelf)
		{
			mPutObj = holdable_object;
			mPutObj.OnStartPlaceArea();
		}
		else
		{
			mPutObj = null;
		}
	}

    public override void LockOn()
    {
        base.LockOn();
		if (mPutObj)
		{
			mPutObj.LockOn();
		}
    }

    public override void LockOff()
    {
        base.LockOff();
		if (mPutObj)
		{
			mPutObj.LockOff();
		}
    }

    public override ActionObjBase TryGetLockProxy()
    {
        if (mPutObj != null) return mPutObj;
		return this;
    }
}
