/*
 * Train door that serves as a stage exit and as an IGate, and cannot be locked on until it is
 * open. Open slides the two door sprites apart before setting mIsOpen. OpenNoReaction sets the
 * flag and hides both sprites at once. When open, touching starts the clear demo. Area entry is
 * reported like a level door, but with a train close sound.
 */
using System;
using UniRx.Async;
using DG.Tweening;
using KuuLibrary;
using KuuLibrary.Constant;
using UnityEngine;

public class DoorStationClear :  TouchObjBase, IAreaInObj, IGate
{
	public SceneDemo mClearDemo;

	[SerializeField]
	[Child("TrainDoor_L", true)]
	private SpriteRenderer mDoorL;
	[SerializeField]
	[Child("TrainDoor_R", true)]
	private SpriteRenderer mDoorR;

	private bool mIsOpen = false;

    //-------------------------------------------------
    //
    //-------------------------------------------------
    public override bool CanActionByUp()
	{
		return true;
	}

	/// <summary>
	/// Lock-on only becomes possible after Open or OpenNoReaction has set mIsOpen.
	/// </summary>
	public override bool CanLockOn()
	{
		if(!mIsOpen)
		{
			return false;
		}
		return base.CanLockOn();
	}

	protected override void Awake()
	{
		// Cleared before base.Awake is called.
		needLamp = false;
		base.Awake();
	}

	//-------------------------------------------------
	// 
	//-------------------------------------------------
	public override void DoTouchAction()
    {
        Clear();
    }

    //-------------------------------------------------
    //
    //-------------------------------------------------
    private async UniTask Clear()
    {
		await mClearDemo.StartDemo(NovelViewType.Balloon);
	}

    //-------------------------------------------------
    //
    //-------------------------------------------------
    public AreaInInfo GetAreaInInfo()
	{
		return new AreaInInfo()
		{
			mPosition = LitTrans.Position(transform),
			mStageArea = StageArea.FindInParent(this),
			mStageLayer = StageLayer.GetByLayer(gameObject.layer),
			mIsRight = true
		};
    }

	public void OnAreaInCompolete()
	{
        AudioManager.gi().Play2dSe("train_closeDoor");
    }

	//-------------------------------------------------
	// IGate Method
	//-------------------------------------------------
	public bool IsOpen()
	{
		return mIsOpen;
	}

	public async UniTask Open()
	{
        AudioManager.gi().Play2dSe("train_openDoor");
        // Each door moves 43 units outward from its current local x over 3 seconds with InOutQuad
        // easing. For example, doors at x = 0 end at -43 and 43. Both tweens start before either
        // is awaited, so they run together.
        var moveL = mDoorL.transform.DOLocalMoveX(mDoorL.transform.localPosition.x - 43f, 3.0f).SetEase(Ease.InOutQuad).ToAwaiter();
        var moveR = mDoorR.transform.DOLocalMoveX(mDoorR.transform.localPosition.x + 43f, 3.0f).SetEase(Ease.InOutQuad).ToAwaiter();
        await moveL;
        await moveR;
		// Set only after both tweens finish, so lock-on stays off for the whole 3-second slide.
		mIsOpen = true;
    }

    public async UniTask Close()
    {
        CloseNoReaction();
        await UniTask.CompletedTask;
    }
    public void CloseNoReaction()
	{

	}

	public void OpenNoReaction()
	{
		mIsOpen = true;
		mDoorL.gameObject.SetActive(false);
		mDoorR.gameObject.SetActive(false);
    }	
}
