/*
 * A socket that accepts either a cord head or a vacuum cleaner, and records the connected cord in
 * mConnectedCode. While it is empty, holding either item makes it touchable and a combination
 * target, and a touch plugs the item in. A touch while a cord is connected unplugs it and hands
 * its head back to the player. SocketCode keeps the field current through OnConnected and
 * OnDisconnected.
 */
using UnityEngine;
using KuuLibrary.GameScene;
using Constant;
using KuuLibrary;

public class Socket : TouchObjBase
{
	private SocketCode mConnectedCode;

	public Vector3 mSocketOffset;

	public bool mIsVacuumToRight = true;

	public override bool CanTouchWhenHold()
	{
		if (mConnectedCode == null &&
			Player.Instance.IsHoldObj<SocketCodeHead>())
		{
			return true;
		}

		if (mConnectedCode == null &&
			Player.Instance.IsHoldObj<VacuumCleaner>())
		{
			return true;
		}

		return false;
	}

	public override bool CanTouchWhenGrab()
	{
		if (mConnectedCode == null &&
			Player.Instance.IsGrabObj<VacuumCleanerGrab>())
		{
			return true;
		}

		return base.CanTouchWhenGrab();
	}

	protected override LockOnType GetLockOnType()
	{
		if (IsCanPlugIn())
		{
			return LockOnType.Combination;
		}

		return base.GetLockOnType();
	}

	private bool IsCanPlugIn()
	{
		if (mConnectedCode == null &&
			Player.Instance.IsHoldObj<SocketCodeHead>())
		{
			return true;
		}

		if (mConnectedCode == null &&
			Player.Instance.IsHoldObj<VacuumCleaner>())
		{
			return true;
		}

		return false;
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (IsCanPlugIn() == false)
		{
			return base.GetLockOnActionTips();
		}

		return eActionTips.PlugIn;
	}

	public override void DoTouchAction()
	{
		NoCollectReaction();

		// プラグをソケットから外そうとしたとき
		if (mConnectedCode != null)
		{
			// SocketCode内で削除しない
			var connectedCode = mConnectedCode;
			mConnectedCode.Disconnect(this);
			connectedCode.TakeHead();
		}
		else if (Player.Instance.IsHoldObj<SocketCodeHead>())
		{
			// プラグをつないだ状態にする。
			Player.Instance.GetHoldObj<SocketCodeHead>().GetParent().Connect(this);
		}
		else if (Player.Instance.IsHoldObj<VacuumCleaner>())
		{
			Player.Instance.GetHoldObj<VacuumCleaner>().Connect(this, mIsVacuumToRight);
		}
		else if (Player.Instance.IsGrabObj<VacuumCleanerGrab>())
		{
			// 掃除機を効果してしまったので、離す
			Player.Instance.ActionUnGrabObj();
		}
	}

	public void OnConnected(SocketCode code)
	{
		mConnectedCode = code;
	}

	public void OnDisconnected(SocketCode code)
	{
		mConnectedCode = null;
	}

	public Vector3 GetSocketAnchor()
	{
		// Converts the local plug offset to world space; the gizmo below marks the same point.
		return transform.TransformPoint(mSocketOffset);
	}

	protected override void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;
		KuuGizmos.DrawLocalWireSphere(transform, mSocketOffset, 1f);
		base.OnDrawGizmos();
	}
}
