/*
 * A switch that enables a set of depth holes and room lamp switches and activates an inner gate.
 * Deactivating reverses these and shows a corridor lamp. Init picks either state from whether a
 * stage progress is already done.
 */
using UnityEngine;
using UniRx.Async;
public class HouseLivingEntry : CacheBehaviour, ISwitch {
	[EnumString(typeof(StageProgress))]
	public string mClearedProgress = null;
	public DepthHole[] mBlockingDepthHoles = null;
	public RoomLampSwitch[] mBlockingRoomLampSwitches = null;
	public GateController mGateInner = null;
	bool mIsActivated = false;
	public Lamp mLampCorriderLeak = null;
	public void Init() {
		if( SingletonMonoBehaviour<GameScene>.Instance.IsDoneProgress(mClearedProgress) ) {
			Activate();
		}
		else {
			Deactivate();
		}
	}
	void ActivateInner() {
		foreach( var depthHole in mBlockingDepthHoles ) {
			depthHole.gameObject.SetActive(true);
		}
		foreach( var roomLampSwitch in mBlockingRoomLampSwitches ) {
			roomLampSwitch.EnableUse();
		}
		mIsActivated = true;
	}
	public void Activate() {
		ActivateInner();
		mGateInner.Activate();
	}
	public async UniTask ActivateAsync() {
		// The async path waits half a second before changing anything, then awaits the inner
		// gate's own async activation.
		await KuuTime.Wait(0.5f);
		ActivateInner();
		await mGateInner.ActivateAsync();
	}
	public void Deactivate() {
		foreach( var depthHole in mBlockingDepthHoles ) {
			depthHole.gameObject.SetActive(false);
		}
		foreach( var roomLampSwitch in mBlockingRoomLampSwitches ) {
			roomLampSwitch.DisableUse();
		}
		mGateInner.Deactivate();
		// Only Deactivate touches this lamp; neither Activate path hides it again.
		mLampCorriderLeak.Show();
		mIsActivated = false;
	}
	public UniTask DeactivateAsync() {
		return default(UniTask);
	}
	public bool IsActivated() {
		return mIsActivated;
	}
}
