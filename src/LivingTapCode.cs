/*
 * A power strip that cycles through four states, one per touch. State 0 enables the TV, state 2
 * brightens the floor light, and states 1 and 3 pass false to both. Each state shows its own plug
 * sprite. Init applies the starting state.
 */
using Constant;
using UnityEngine;

public class LivingTapCode : TouchObjBase
{
	[SerializeField]
	[Child("Code", true)]
	private SpriteRenderer mCodeSp;

	public Sprite mCodeTv;

	public Sprite mCodeNon;

	public Sprite mCodeFloorLight;

	public Lamp mFloorLight;

	public TV mTv;

	private int mStateIdx;

	public void Init()
	{
		ApplyState();
	}

	protected override bool IsDisableIfHide()
	{
		return true;
	}

	public override void DoTouchAction()
	{
		Player.Instance.PlayAnimAction();
		NoCollectReaction();
		// Wraps from 3 back to 0.
		mStateIdx = KuuMath.Mod(mStateIdx + 1, 4);
		AudioManager.gi().Play2dSe(SeList.stage2floor_switch);
		ApplyState();
	}

	private void ApplyState()
	{
		mTv.ApplyEnable(mStateIdx == 0);
		mFloorLight.ChangeBright(mStateIdx == 2);
		mCodeSp.sprite = ((mStateIdx == 0) ? mCodeTv : ((mStateIdx == 2) ? mCodeFloorLight : mCodeNon));
	}
}
