/*
 * Ticket machine that charges the IC card only once. While the player holds mIcCard and it is not
 * charged yet, the machine locks on as a combination with the charge tip. A touch then charges it,
 * plays the success sound and shows the TicketMachine caption. Any other touch plays the error
 * sound with the plain collect reaction.
 */
using UnityEngine;

public class TicketMachine : TouchCollectObjBase
{
	public HoldableObject mIcCard;

	bool mIsCharged;

	public override bool CanTouchWhenHold()
	{
		return true;
	}

	protected override LockOnType GetLockOnType()
	{
		if (CanCharge())
			return LockOnType.Combination;
		return base.GetLockOnType();
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (!CanCharge())
			return base.GetLockOnActionTips();
		return eActionTips.Charge;
	}

	bool CanCharge()
	{
		// Once mIsCharged is set nothing clears it, so this stays false afterwards.
		return !mIsCharged && Player.Instance.IsHoldObj(mIcCard);
	}

	public override void DoTouchAction()
	{
		if (CanCharge())
		{
			mIsCharged = true;
			AudioManager.gi().Play2dSe("ticket_success", 1f, 1.0f);
			CollectAndReactionAndMessage("TicketMachine");
			Player.Instance.PlayAnimAction();
		}
		else
		{
			AudioManager.gi().Play2dSe("ticket_error", 1f, 1.0f);
			CollectAndReaction();
		}
	}

	public bool IsCharged()
	{
		return mIsCharged;
	}
}
