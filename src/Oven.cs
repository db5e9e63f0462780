/*
 * Lets the player heat a water-filled cup in an oven, run the oven empty, or take a heated cup
 * back out. A state machine ticked from Update has two states. Idle hides the lamp. Heating shows
 * the lamp, plays the oven sound and returns to idle once its 6.5-second check passes. The cup
 * inside is kept in mHeatingCup, and its object is hidden while it is in the oven. The cup is made
 * hot as soon as it goes in, not when the timer ends.
 */
using UnityEngine;
using UniRx.Async;
using System;
using KuuLibrary;
using KuuStandard;
using Constant;

public class Oven : TouchCollectObjBase, IUseSm
{
	public override bool CanLockOn()
	{
		// Any state other than idle means heating is running, so the oven can't be targeted until
		// the timer returns it to idle.
		if (Sm.IsState(this, ExeIdle) == false)
		{
			// ふきこぼれてるとき
			return false;
		}

		return base.CanLockOn();
	}

	public override bool CanTouchWhenHold()
	{
		return true;
	}

	protected override LockOnType GetLockOnType()
	{
		if (IsCanPutIn())
		{
			return LockOnType.Combination;
		}

		return base.GetLockOnType();
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (IsCanPutIn() == false)
		{
			return base.GetLockOnActionTips();
		}

		return eActionTips.PutIn;
	}

	/// <summary>
	/// True only when the oven is empty and the held cup is full of water and not yet hot. This one
	/// test picks both the Combination lock-on type and the PutIn tip, and it matches the branch in
	/// DoTouchAction that starts heating.
	/// </summary>
	private bool IsCanPutIn()
	{
		if (mHeatingCup == null &&
			Player.Instance.IsHoldObj<Cup>())
		{
			var cup = Player.Instance.GetHoldObj<Cup>();
			if (cup.IsWaterFull() &&
				cup.IsHot() == false)
			{
				return true;
			}
		}
		return false;
	}

	[SerializeField, Child("OvenLamp", isAdditionalChild: true)]
	private Lamp mOvenLamp = null;
	[SerializeField, Me]
	private SmKeeperObj mSm;
	/// <summary>
	/// Non-null means the oven is occupied. StartHeatWithCup sets it and TakeOutCup clears it.
	/// </summary>
	private Cup mHeatingCup;

	protected override void Awake()
	{
		base.Awake();

		needLamp = false;
		// Starting in idle hides the lamp on the first update.
		Sm.Set(this, ExeIdle);
	}

	public override void DoTouchAction()
	{
		if (Player.Instance.IsHoldAny())
		{
			// Once a cup is inside, anything held gets the already-in line, even a second valid
			// cup.
			if (mHeatingCup != null)
			{
				// 暖められている最中
				CollectAndReactionNoMessage();
				SingletonMonoBehaviour<GameScene>.Instance.Monologue.PlayTextByKey("Monologue/House", "Oven_AlreadyCupIsIn");
			}
			else
			{
				if (Player.Instance.IsHoldObj<Cup>())
				{
					var cup = Player.Instance.GetHoldObj<Cup>();
					if (cup.IsWaterFull())
					{
						if (cup.IsHot())
						{
							// 温められたコップ
							CollectAndReactionNoMessage();
							SingletonMonoBehaviour<GameScene>.Instance.Monologue.PlayTextByKey("Monologue/House", "Oven_AlreadyHotCup");
							return;
						}

						StartHeatWithCup().Forget();
						return;
					}
					else
					{
						// 水なしコップ
						CollectAndReactionNoMessage();
						SingletonMonoBehaviour<GameScene>.Instance.Monologue.PlayTextByKey("Monologue/House", "Oven_NoWaterCup");
						return;
					}
				}

				// 加熱対象ではないものを加熱
				SingletonMonoBehaviour<GameScene>.Instance.Monologue.PlayTextByKey("Monologue/House", "Oven_NoHeatObj");
			}
		}
		else
		{
			if (mHeatingCup != null)
			{
				// 暖めてるコップを取り出す
				TakeOutCup().Forget();
			}
			else
			{
				// ただ電源を入れた
				StartHeatEmpty();
			}
		}
	}

	public SmKeeper GetSmKeeper()
	{
		return mSm.Get;
	}


	public async UniTask StartHeatWithCup()
	{
		// コレクト
		// つないで、アニメーション
		// 加熱開始
		CollectAndReactionNoMessage();

		Cup cup = Player.Instance.StealHoldObj<Cup>();
		cup.gameObject.SetActive(false);
		// The cup is stored and made hot before the animation is awaited, so a touch during the
		// animation already sees the oven as occupied.
		cup.Heat();

		// 装着
		mHeatingCup = cup;

		var task = Player.Instance.StartBindWithOnetimeAnim(PlayerAction.action);
		AudioManager.gi().Play2dSe(SeList.Se_SupplyWater, 1f, 1f);
		ActionGuideCtrl.gi().HideGuide();
		// The heating state, with its lamp, sound and timer, starts only after the bind animation
		// finishes and the player is released.
		await task;
		Player.Instance.EndBind();

		Sm.Set(this, ExeHeating);

	}

	public void StartHeatEmpty()
	{
		CollectAndReaction();
		Player.Instance.PlayAnimAction();
		Sm.Set(this, ExeHeating);

	}

	public async UniTask TakeOutCup()
	{
		CollectAndReactionNoMessage();

		Cup cup = mHeatingCup;
		// Clearing before the await makes the oven read as empty during the take-out animation;
		// the cup is shown again and handed over only afterwards.
		mHeatingCup = null;
		var task = Player.Instance.StartBindWithOnetimeAnim(PlayerAction.action);
		AudioManager.gi().Play2dSe(SeList.Se_PotAction002, 1f, 1f);
		await task;
		cup.gameObject.SetActive(true);
		Player.Instance.HoldObj(cup);
	}

	protected override void Update()
	{
		base.Update();

		Sm.Update(this);
	}

	void ExeIdle()
	{
		if (Sm.IsFirstStep(this))
		{
			mOvenLamp.Hide();
		}
	}

	void ExeHeating()
	{
		if (Sm.IsFirstStep(this))
		{
			mOvenLamp.Show();
			AudioManager.gi().Play2dSe(SeList.Se_Oven, 1f, 1f);
		}

		// When the elapsed-time check against 6.5 passes, heating ends, and idle's first step
		// turns the lamp off.
		if (Sm.IsGrEqTime(this, 6.5f))
		{
			// 終わり
			Sm.Set(this, ExeIdle);
		}
	}
}
