/*
 * A miniature that slides between two positions and switches lights in the scene between states A
 * and B. InitCache scans the whole hierarchy from the root for ShiftedLight components and keeps
 * the one in the same stage area apart from the rest. Awake sets every light to the starting side
 * at once. Each touch plays the slide, fades the same-area light over 0.7 seconds, switches the
 * others immediately and flips mIsLampB. Lock-on waits for a running slide to end and for the
 * alpha control to report the object visible.
 */
using Constant;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class MoonMiniature : TouchCollectObjBase
{
	[SerializeField]
	private ShiftedLight[] mShiftedLights;

	[SerializeField]
	[Me(true)]
	private Animator mAnim;

	[SerializeField]
	private ShiftedLight mShiftedLightSameArea;

	[SerializeField]
	[Me(true)]
	private GhostObjAlphaCtrl mAlphaCtrl;

	public bool mIsStartAtB;

	private bool mIsLampB;

	private const float cTimeAnim = 0.7f;

	public override bool InitCache()
	{
		base.InitCache();
		List<ShiftedLight> shifted_arr = new List<ShiftedLight>();
		Transform root = KuuTrans.CalcRoot(base.transform);
		StageArea self_area = StageArea.FindInParent(this);
		// If several lights share this area, the last one visited is kept.
		mShiftedLightSameArea = null;
		KuuTrans.RecursiveProcess(root, delegate(Transform trans)
		{
			ShiftedLight shiftedLight = KuuComp.TryGet<ShiftedLight>(this, trans);
			if (shiftedLight)
			{
				if (StageArea.FindInParent(shiftedLight) == self_area)
				{
					mShiftedLightSameArea = shiftedLight;
				}
				else
				{
					shifted_arr.Add(shiftedLight);
				}
			}
		}, true);
		mShiftedLights = shifted_arr.ToArray();
		return true;
	}

	protected override void Update()
	{
		base.Update();
		mAlphaCtrl.UpdateVisibleWithLamp();
		mAlphaCtrl.UpdateAlphaBoth();
	}

	protected override void Awake()
	{
		base.Awake();
		needLamp = false;
		if (mIsStartAtB)
		{
			mIsLampB = true;
		}
		else
		{
			mIsLampB = false;
		}
		if (mIsLampB)
		{
			mShiftedLightSameArea.ToggleToBNow();
		}
		else
		{
			mShiftedLightSameArea.ToggleToANow();
		}
		foreach (ShiftedLight shiftedLight in mShiftedLights)
		{
			if (mIsLampB)
			{
				shiftedLight.ToggleToBNow();
			}
			else
			{
				shiftedLight.ToggleToANow();
			}
		}
	}

	/// <summary>
	/// Poses the animator at the start of the clip the next touch will play and freezes it at speed
	/// 0, so enabling shows the correct position without playing the slide.
	/// </summary>
	private void OnEnable()
	{
		if (mIsLampB)
		{
			mAnim.Play("MoveLtoR");
			mAnim.Update(0f);
			mAnim.speed = 0f;
		}
		else
		{
			mAnim.Play("MoveRtoL");
			mAnim.Update(0f);
			mAnim.speed = 0f;
		}
	}

	public override bool CanLockOn()
	{
		// Checks the clip the last touch started: after sliding from B, mIsLampB is false and
		// MoveLtoR is the clip tested.
		if (KuuAnim.IsPlayAndNotEndAnim(mAnim, mIsLampB ? "MoveRtoL" : "MoveLtoR"))
		{
			return false;
		}
		if (!mAlphaCtrl.IsVisible())
		{
			return false;
		}
		return base.CanLockOn();
	}

	public override void DoTouchAction()
	{
		CollectAndReaction();
		Player.Instance.PlayAnimAction();
		if (mIsLampB)
		{
			mAnim.Play("MoveLtoR");
			mAnim.speed = 1f;
			// The same-area light fades over cTimeAnim, like the animation; the others switch at once.
			mShiftedLightSameArea.ToggleToA(cTimeAnim).Forget();
		}
		else
		{
			mAnim.Play("MoveRtoL");
			mAnim.speed = 1f;
			mShiftedLightSameArea.ToggleToB(cTimeAnim).Forget();
		}
		foreach (ShiftedLight shiftedLight in mShiftedLights)
		{
			if (mIsLampB)
			{
				shiftedLight.ToggleToANow();
			}
			else
			{
				shiftedLight.ToggleToBNow();
			}
		}
		// Flipped last, so the branches above read the side from before the touch.
		mIsLampB = !mIsLampB;
	}
}
