/*
 * Ghost cleared once the kotatsu reports connected; until then it follows lamp visibility and
 * self-talks, and its no-reaction opening also forces mSocketCode to disconnect.
 */
using UniRx.Async;
using UnityEngine;

public class GhostFriendALiving : GhostFriendABase
{
	public Kotatsu mKotatsu = default;
	public SocketCode mSocketCode = default;

	public override void OpenNoReaction()
	{
		base.OpenNoReaction();
		mSocketCode.DisconnectForce();
	}

	void Update()
	{
		CtrlNoiseAlpha();
		CtrlAlpha();
		if (!IsExistAndNotCleared())
		{
			return;
		}
		CtrlVisibleWithLamp();
		if (!IsCanAction())
		{
			return;
		}
		if (mKotatsu.IsConnected())
		{
			Clear().Forget();
		}
		CtrlSelfTalk();
	}
}
