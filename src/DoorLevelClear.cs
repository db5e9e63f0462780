/*
 * Level-exit door that can be acted on with an up input. Touching it plays the door-open sound and
 * starts the clear demo as a balloon. For area entry it reports its position, the enclosing
 * StageArea, the StageLayer matching its GameObject layer and a right-facing flag. It plays the
 * door-close sound once the entry completes.
 */
using System;
using UniRx.Async;
using KuuLibrary;
using KuuLibrary.Constant;
using UnityEngine;

public class DoorLevelClear : TouchObjBase, IAreaInObj
{
	public SceneDemo mClearDemo;

    //-------------------------------------------------
    //
    //-------------------------------------------------
    public override bool CanActionByUp()
	{
		return true;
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
        AudioManager.gi().Play2dSe("openDoor");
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
        AudioManager.gi().Play2dSe("closeDoor");
    }
}
