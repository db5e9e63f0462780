/*
 * Uses the same idle and chase control as the other house QTE ghost, but can also move between
 * stage areas. As an area-out object it names itself as the destination. Its area-in info places
 * it at its current position, facing right, in the area set by SetToStageArea, on that area's
 * default layer.
 */
using KuuStandard.Sm.Structures;
using UnityEngine;

public class GhostHouseQteGirl : GhostBase, IUseSm, IAreaOutObj, IAreaInObj
{
	[SerializeField, Me]
	private SmKeeperObj mSm;
	[SerializeField, Child("StateChase", true)]
	private GhostStateChase mStateChase;
	public HouseQte mHost;
	private StageArea mNextToStageArea;

	public SmKeeper GetSmKeeper()
	{
		return mSm.Get;
	}

	public override void Init()
	{
		base.Init();

		Sm.Set(this, ExeIdle);
	}

	public void StartChase()
	{
		Sm.Set(this, ExeChase);
	}

	public void EndChase()
	{
		CtrlIdle();
		Sm.Set(this, ExeIdle);
	}

	protected virtual void Update()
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
		CtrlSelfTalk();
		Sm.Update(this);
	}

	void ExeIdle()
	{
		// 何かする人じゃないので何もしない
	}

	void ExeChase()
	{
		mStateChase.MyUpdate();
	}

	public void SetToStageArea(StageArea stage_area)
	{
		mNextToStageArea = stage_area;
	}

	AreaInInfo IAreaInObj.GetAreaInInfo()
	{
		// SetToStageArea must be called before this is read, because the default layer is taken
		// from that area.
		return new AreaInInfo() { mPosition = transform.position, mIsRight = true, mStageArea = mNextToStageArea, mStageLayer = mNextToStageArea.GetDefaultLayer() };
	}

	void IAreaInObj.OnAreaInCompolete()
	{
	}

	IAreaInObj IAreaOutObj.GetDestination()
	{
		return this;
	}
}
