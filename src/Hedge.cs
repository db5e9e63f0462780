/*
 * Hedge that hides a key while mKey is set. A touch then plays a sound, waits for the player's
 * action animation, and activates the key in the player's hand. Init clears mKey once
 * Seaside_OpenBreaker is done, so no key is handed out after that. Once mKey is null, touches call
 * CollectAndReaction.
 */
using UniRx.Async;
using UnityEngine;

public class Hedge : TouchCollectObjBase
{
	public HoldableObject mKey;
	public void Init()
    {
        if (GameScene.Instance.IsDoneProgressEnum(StageProgress.Seaside_OpenBreaker))
        {
			mKey = null;
		}
    }

    //-------------------------------------------------
    //
    //-------------------------------------------------
    public override void DoTouchAction()
	{
		if (mKey)
		{
			CollectThis();
			LookupKey().Forget();
		}
		else
		{
            CollectAndReaction();
		}
    }

	private async UniTask LookupKey()
	{
		AudioManager.gi().Play2dSe(SeList.seKeyget);
		await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.action);
        mKey.gameObject.SetActive(true);
        Player.Instance.HoldObj(mKey);
        mKey = null;
        AudioManager.gi().Play2dSe(SeList.seKeyFanfare);
    }
}
