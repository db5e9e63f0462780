/*
 * Models a floor cord whose head the player can pick up, carry and plug into a Socket. A touch
 * with the head in hand puts it down through the player's unhold task. An empty-handed touch picks
 * it up, unplugging first if needed. Connect records the socket, informs it and awaits the
 * put-down. It then shows the plugged-cord sprite, hides the ground head and notifies the kotatsu.
 * Disconnect undoes the socket link, the sprite and the kotatsu notice.
 */
using System;
using UnityEngine;
using UniRx.Async;
using Constant;

public class SocketCode : TouchCollectObjBase
{
	[SerializeField, Child("HeadGround", isAdditionalChild: true)]
	private SpriteRenderer mHeadGround = null;
	[SerializeField, Child("ConnectedCode", isAdditionalChild: false)]
	private SpriteRenderer mConnectedCode = null;
	[SerializeField, Child("Head", isAdditionalChild: true)]
	private SocketCodeHead mHead = null;

	public float mFlipPosLeft;
	public float mFlipPosRight;
	public float mMinX;
	public float mMaxX;
	public Vector3 mHoseBaseAnchor;

	private Socket mConnectSocket;

	public Kotatsu mKotatsu;

	protected override void Awake()
    {
        base.Awake();

		// The plugged-cord sprite is added to the highlight only when it is assigned.
		AppendLockOnSprites(mHeadGround);
		if (mConnectedCode)
		{
			AppendLockOnSprites(mConnectedCode);
		}
    }

    public override void DoTouchAction()
    {
        CollectAndReaction();
        
        if (Player.Instance.IsHoldObj(mHead))
        {
            PutHead().Forget();
        }
		else if (Player.Instance.IsHoldOrGrabAny() == false)
		{
			TakeHead();
		}
    }

	public void TakeHead()
	{
		mHead.gameObject.SetActive(true);
		// The head lying on the floor is hidden because the player now holds it.
		mHeadGround.gameObject.SetActive(false);
		if (mConnectSocket)
		{
			Disconnect(mConnectSocket);
		}

		Player.Instance.HoldObj(mHead);
	}

	private async UniTask PutHead()
	{
		// Awaited, so Connect continues only once the head has been put down.
		await Player.Instance.TaskUnHoldObjToStage(mHead);
	}

	public void OnPutHead()
	{
		mHead.transform.parent = this.transform;
		mHead.gameObject.SetActive(false);

		// A plugged cord shows the connected sprite instead, so the ground head reappears only
		// when unplugged.
		if (mConnectSocket == null)
		{
			mHeadGround.gameObject.SetActive(true);
		}

		mHead.StoreSections();
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		Gizmos.color = Color.blue;

		KuuGizmos.DrawLocalWireSphere(transform, mFlipPosLeft * Vector3.right, 2f);
		KuuGizmos.DrawLocalWireSphere(transform, mFlipPosRight * Vector3.right, 2f);

		Gizmos.color = Color.blue;
		KuuGizmos.DrawLocalLine(transform,
			mMinX * Vector3.right, mMaxX * Vector3.right
		);

		Gizmos.color = Color.magenta;
		KuuGizmos.DrawLocalWireSphere(transform, mHoseBaseAnchor, 2f);
	}

	public override bool CanTouchWhenHold()
	{
		return true;
	}

	// 座標などを扱いやすくする
	public void GetFlipPosXes(out float left_pos, out float right_pos)
	{
		// Converts the local flip offsets to world x, in the same way as GetMinMaxXes.
		left_pos = transform.TransformPoint(
			mFlipPosLeft * Vector3.right
		).x;

		right_pos = transform.TransformPoint(
			mFlipPosRight * Vector3.right
		).x;
	}

	public void GetMinMaxXes(out float min, out float max)
	{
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

	// 床にあるときしか成功しないはず
	public async UniTask Connect(Socket socket)
	{
        // ソケットに接続
        mConnectSocket = socket;
		// Set before the await, so the cord already counts as connected while the head is put
		// down; OnPutHead reads this to keep the ground head hidden.
		mConnectSocket.OnConnected(this);
		// コードを上に持っていく
		await PutHead();

		// Without the plugged sprite, the socket link stays but the ground head stays as it is and
		// the kotatsu is not notified.
		if (mConnectedCode == null)
		{
			Debug.LogWarningFormat(this, $"コードがつながれたのに接続用のConnectedCodeが設定されていません");
			return;
		}

        mConnectedCode.gameObject.SetActive(true);
		mHeadGround.gameObject.SetActive(false);

		if (mKotatsu)
		{
			mKotatsu.Connected();
		}
	}

	// 床にあるときしか成功しないはず
	public void Disconnect(Socket socket)
	{
		// Uses the stored socket rather than the argument, so it needs a current connection; each
		// call site shown checks for one first.
		mConnectSocket.OnDisconnected(this);
		mConnectSocket = null;
		if (mConnectedCode)
		{
			mConnectedCode.gameObject.SetActive(false);
		}

		if (mKotatsu)
		{
			mKotatsu.Disconnected();
		}
	}


	/// <summary>
	/// Does nothing when unplugged. Otherwise it unplugs and then runs OnPutHead, which now shows
	/// the ground head because the socket is cleared.
	/// </summary>
	public void DisconnectForce()
	{
		if (mConnectSocket)
		{
			Disconnect(mConnectSocket);

			OnPutHead();
		}
	}
}
