/*
 * Moves a pigeon along the x axis with a state machine. Awake fixes a walking direction from the
 * two run anchors and starts ExeIdle. While idle, CtrlMoveToPos picks a speed each frame from
 * where the player and the food are, and backs away when the player comes close. It switches to
 * ExeRunAway once the pigeon passes mRunFromAnchor. ExeRunAway eases the bird away by the anchor
 * offset and waits until the player leaves, then ExeRunFrom eases it from mRunToAnchor back to
 * mRunFromAnchor and returns to idle. Update only advances the state machine while the scene is
 * playable.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// 鳩
/// </summary>
public class Pigeon : SmBehaviour
{
	/// <summary>
	/// Half sizes of the xy boxes around a transform: sense (used for both player and food), near
	/// and too near. Only the x widths differ.
	/// </summary>
	readonly Vector2 cSenseCheckSize = new Vector2(300, 100);
	readonly Vector2 cNearCheckSize = new Vector2(80, 100);
	readonly Vector2 cTooNearCheckSize = new Vector2(30, 100);

	/// <summary>餌</summary>
	public HoldableObject mFood;

	//プレイヤーが餌を持っている時に、鳩がプレイヤーと保つ距離
	const float cKeepDisFood = 35;
	//餌がない時に、鳩がプレイヤーと保つ距離
	const float cKeepDis = 95;
	//プレイヤーが餌を置いた時に、鳩が餌と保つ距離
	const float cKeepDisPutFood = 20;

	public Transform mRunToAnchor;
	/// <summary>近すぎてその方向と逆に逃げる</summary>
	public Transform mRunFromAnchor;
	Vector3 mRunToPos;
	Vector3 mRunFromPos;


	//（プレイヤーが近づいたら）離れるために移動する速さ
	const float cTooNearRunSpeed = 110;
	//餌がある時の歩く速さ
	const float cWalkSpeedFood = 70;
	//歩く速さ
	const float cWalkSpeed = 40;
	//歩く加速度
	const float cAccel = 110;


	//餌がある時に歩き出すまでの待ち時間
	const float cWalkRightDelayFood = 0.5f;
	//プレイヤーの目の前から遠ざかった時
	//すぐ歩き出すと違和感感じたので少し待ちます
	const float cWalkRightDelay = 1;
	Vector3 mOriginPos;
	//鳴き声
	public AudioClip[] mVoiceArray;
	//次に鳴くまでの時間
	float mVoiceWaitTime = 1;



	/// <summary>
	/// 歩く速さ
	/// </summary>
	float mSpd = 0;
	[SerializeField, Me(isGet = true)] Animator mAnim;
	[SerializeField, Child("Voice", isGet = true)] AudioSource mVoice;


	//歩き出すまでの待ち時間
	float mWalkRightDelay;


	/// <summary>
	/// mRunToAnchorからmRunFromAnchorへの向き
	/// </summary>
	float mWalkTosign;

	/// <summary>
	/// mWalkTosignが右向きか
	/// </summary>
	bool mSign;

	const float cFlyTime = 1;

	/// <summary>
	/// 逃げる・戻る移動にかける時間
	/// </summary>
	const float cRunAwayTime = 1;

	private void Awake()
	{
		// +1 when mRunFromAnchor lies right of mRunToAnchor and -1 when it lies left; Mathf.Sign
		// gives +1 for equal x. Speeds and targets below are multiplied by it, so a positive
		// mSpd*mWalkTosign means walking toward the run-from side.
		mWalkTosign = Mathf.Sign((mRunFromAnchor.position - mRunToAnchor.position).x);
		mSign = mWalkTosign > 0;
		// Home x, used as the walking target when there is no food to follow.
		mOriginPos = transform.position;
		mWalkRightDelay = 0;
		Sm.Set(this, ExeIdle);
	}

	/// <summary>
	/// 待機中
	/// </summary>
	private void ExeIdle()
	{
		// Entering idle (from Awake or back from ExeRunFrom) clears any speed and pending delay.
		if (Sm.IsFirstStep(this))
		{
			mSpd = 0;
			mWalkRightDelay = 0;
		}

		if(GameScene.Instance.IsPlayable())
		{
			CtrlMoveToPos();
		}
		CtrlAnim(mSpd);
	}

	/// <summary>
	/// 歩きアニメーション
	/// </summary>
	/// <param name="spd"></param>
	private void CtrlAnim(float spd)
	{
		//反転判定
		if (spd < 0)
		{
			// Facing flips through the x scale, and at zero speed the last facing is kept.
			transform.localScale = new Vector3(-1, 1, 1);
		}
		else if (spd > 0)
		{
			transform.localScale = new Vector3(1, 1, 1);
		}

		//鳩の歩きアニメと停止アニメ再生
		if (Mathf.Abs(spd) > 0)
		{
			mAnim.Play("Pigeon_Walk");
			// Walk playback scales with speed: walking at 40 plays at 1, the 70 food walk at 1.75,
			// and the 110 retreat at 2.75.
			mAnim.speed = Mathf.Abs(spd) / cWalkSpeed;
		}
		else
		{
			mAnim.Play("Pigeon_Idle");
			mAnim.speed = 1;
		}
	}

	#region 試作

	/// <summary>
	/// プレイヤーが食べ物を持ってる、またはデバッグ入力中、という条件判定
	/// </summary>
	/// <returns></returns>
	private bool IsHoldFood()
	{
		// Also true while the debug clear input is held, so the pigeon behaves as if the player
		// carried food.
		return Player.Instance.IsHoldObj(mFood) || Util.IsInputDebugClear();
	}

	/// <summary>
	/// プレイヤーが食料を持っていない
	/// かつ、食料が同じStageにある
	/// かつ、食料X＞プレイヤーX
	/// </summary>
	/// <returns></returns>
	private bool IsFoodPutAtPlayerRight()
	{
		//プレイヤーが食べ物を持ってる
		if (Player.Instance.IsHoldObj(mFood))
		{
			return false;
		}

		//同じ場所にない
		if (!StageArea.FindInParent(mFood).IsInThisArea(transform))
		{
			return false;
		}
		
		// Compares world x directly and not along mWalkTosign, so the food must be on the player's
		// right whichever way the pigeon walks.
		return mFood.transform.position.x > Player.Instance.transform.position.x;
	}


	//プレイヤーが近い時は離れる
	//プレイヤーが遠い時に餌がない時は家あたりに行く
	//餌がある時は餌の近くに行く

	/// <summary>
	/// 待機中の移動
	/// </summary>
	private void CtrlMoveToPos()
	{
		//プレイヤーが近づいたら離れます
		if (CalcIsPlayerTooNear(transform))
		{
			// Too near, or the player is behind: set a retreat speed against the walking
			// direction, overriding whatever speed was in progress.
			mSpd = -cTooNearRunSpeed * mWalkTosign;
		}
		//餌がなくてプレイヤーが近い
		else if (!IsHoldFood() && !CalcIsFoodSense(transform) && CalcIsPlayerNear(transform))
		{
			//近づくのではなく、とおざかるぞ
			mSpd = mWalkTosign * -cWalkSpeed;
		}

		//反対方向に走っている
		if (mSpd * mWalkTosign < 0)
		{
			//減速
			mSpd += cTooNearRunSpeed * mWalkTosign * SoldanexTime.Dt;

			// mSpd has just been slowed by 110 per second, so a retreat from -110 takes about a
			// second, but each frame the player stays too near resets it. If the pigeon is now
			// behind mRunFromAnchor along mWalkTosign, control passes to ExeRunAway without moving
			// this frame.
			if((transform.position.x - mRunFromAnchor.position.x) * mWalkTosign < 0)
			{
				//mRunFromAnchorを越えたら逃げる
				Sm.Set(this, ExeRunAway);
				return;
			}

			//減速しきったら
			if (mSpd * mWalkTosign > 0)
			{
				// Deceleration overshot past zero, so clamp to zero and wait 0.5 s with food or 1
				// s without before walking forward again.
				mSpd = 0;

				//少し待ってから歩き出す
				mWalkRightDelay = IsHoldFood() ? cWalkRightDelayFood : cWalkRightDelay;
			}	
		}
		else if (mWalkRightDelay > 0)
		{
			mWalkRightDelay -= SoldanexTime.Dt;
		}
		else
		{
			// Target x by priority: in front of a player holding food, beside food put down right
			// of the player, or home. The last two are capped so the pigeon stops short of the
			// player.
			float target = 0;
			//プレイヤーが餌を持っている
			if (IsHoldFood() && CalcIsPlayerSense(transform))
			{
				// Stop 35 units short of the player. With mWalkTosign 1 and the player at x 500,
				// the target is 465.
				target = Player.Instance.transform.position.x - cKeepDisFood * mWalkTosign;
			}
			else if (CalcIsFoodSense(transform) && IsFoodPutAtPlayerRight())
			{
				//エサ基準で
				target = mFood.transform.position.x - cKeepDisPutFood * mWalkTosign;

				//プレイヤーに近づきすぎないように
				float keep_dis_food = Player.Instance.transform.position.x - cKeepDisFood * mWalkTosign;
				// Walking right, the smaller x is the one reached first, so Min keeps the nearer
				// stop, and Max does the same walking left. Food at 480 gives 460 and the player
				// at 500 gives 465, so the target is 460.
				target = mSign ? Mathf.Min(target, keep_dis_food) : Mathf.Max(target, keep_dis_food);
			}
			else
			{
				target = mOriginPos.x;

				//プレイヤーに近づきすぎないように
				float keep_dis = Player.Instance.transform.position.x - cKeepDis * mWalkTosign;
				// Same cap with the wider 95 gap: home at 600 and the player at 500 give min(600,
				// 405) = 405.
				target = mSign ? Mathf.Min(target, keep_dis) : Mathf.Max(target, keep_dis);
			}


			//目的地がまだ先にある時だけ歩く
			if ((target - transform.position.x) * mWalkTosign > 0)
			{
				// Only forward walking happens here. A target behind the pigeon leaves it standing
				// instead of walking back.
				mSpd = (IsHoldFood() ? cWalkSpeedFood : cWalkSpeed) * mWalkTosign;
			}
			else
			{
				mSpd = 0;
			}
		}


		//移動
		transform.position += Vector3.right * mSpd * SoldanexTime.Dt;

		// The voice countdown only advances while the pigeon is idle and the scene is playable.
		CtrlStartVoice();
	}


	/// <summary>
	/// 逃げる：プレイヤーが離れるまで逃げた先で待つ
	/// </summary>
	private void ExeRunAway()
	{
		if (Sm.IsFirstStep(this))
		{
			// The destination is the current position shifted by the RunFrom-to-RunTo offset, not
			// mRunToAnchor itself. Both ends are cached on entry so the ease has fixed endpoints.
			mRunToPos = transform.position + (mRunToAnchor.position - mRunFromAnchor.position);
			mRunFromPos = transform.position;

			//鳩とのふれあい
			GlobalReference.gi().TryUnlockAchievement(eAchievement.PigeonEntry);
		}

		// For the first cRunAwayTime second the position eases in and out. After that, the pigeon
		// waits until no player is near mRunFromAnchor (checked around the anchor, not the pigeon)
		// and then returns.
		if (Sm.IsLsTime(this, cRunAwayTime))
		{
			transform.position = SoldanexVec.CalcIpLerp(mRunFromPos, mRunToPos, Sm.GetTime(this) / cRunAwayTime, eIpType.EaseInOut);
		}
		else if (!CalcIsPlayerNear(mRunFromAnchor))
		{
			Sm.Set(this, ExeRunFrom);
			return;
		}
		// Negative along mWalkTosign so the sprite faces away, with animation speed set from the
		// anchor distance over one second.
		CtrlAnim(-mWalkTosign * (mRunToAnchor.position - mRunFromAnchor.position).magnitude / cRunAwayTime);
	}

	/// <summary>
	/// 逃げた先から戻ってくる
	/// </summary>
	private void ExeRunFrom()
	{
		if (Sm.IsFirstStep(this))
		{
			// The return starts from mRunToAnchor, not from where ExeRunAway left the bird, and
			// ends exactly on mRunFromAnchor.
			mRunToPos = mRunToAnchor.position;
			mRunFromPos = mRunFromAnchor.transform.position;
		}
		if (Sm.IsLsTime(this, cRunAwayTime))
		{
			transform.position = SoldanexVec.CalcIpLerp(mRunToPos, mRunFromPos, Sm.GetTime(this) / cRunAwayTime, eIpType.EaseInOut);
		}
		else
		{
			Sm.Set(this, ExeIdle);
			return;
		}
		CtrlAnim(mWalkTosign * (mRunToAnchor.position - mRunFromAnchor.position).magnitude / cRunAwayTime);
	}
	#endregion

	public bool IsReachToClearPos()
	{
		// Positive once the pigeon is past mSuccessToAnchor in the walking direction; for example,
		// walking left from x 200 it is reached at any x below the anchor's x.
		return (transform.position.x - mSuccessToAnchor.position.x) * mWalkTosign > 0;
	}

	/// <summary>
	/// クリア判定の位置
	/// </summary>
	public Transform mSuccessToAnchor;

	private void Update()
	{
		if (GameScene.Instance.IsPlayable())
		{

			// Every state method, including the idle movement and the voice countdown, pauses
			// while the scene is not playable.
			Sm.Update(this);
		}
	}

	private bool CalcIsPlayerSense(Transform from)
	{
		var half_size = cSenseCheckSize;
		return SoldanexVec.IsInBoxXy(Player.Instance.transform.position, from.transform.position, half_size);
	}
	private bool CalcIsFoodSense(Transform from)
	{
		var half_size = cSenseCheckSize;
		return SoldanexVec.IsInBoxXy(mFood.transform.position, from.transform.position, half_size);
	}
	private bool CalcIsPlayerNear(Transform from)
	{
		var half_size = cNearCheckSize;
		return SoldanexVec.IsInBoxXy(Player.Instance.transform.position, from.transform.position, half_size);
	}
	private bool CalcIsPlayerTooNear(Transform from)
	{
		var half_size = cTooNearCheckSize;
		// Also counts as too near whenever the player is behind the pigeon relative to the walking
		// direction, at any distance.
		return SoldanexVec.IsInBoxXy(Player.Instance.transform.position, from.transform.position, half_size)
			//または鳩の背中側にプレイヤーがいる場合
			|| (Player.Instance.transform.position.x - from.position.x) * mWalkTosign < 0;
	}

	public void Clear()
	{
		// Only resets the animation; mSpd and the state are left as they are.
		mAnim.Play("Pigeon_Idle");
		mAnim.speed = 1;
	}

	/// <summary>
	/// Voice
	/// </summary>
	private void CtrlStartVoice()
	{
		// The countdown pauses while a clip plays, so the 4 to 6 s wait runs after the clip ends.
		if(mVoice.isPlaying)
		{
			return;
		}

		//プレイヤーが餌を持っている
		//または餌の近くにいる場合はよく鳴きます。
		float grow_rate;
		if(IsHoldFood() || CalcIsFoodSense(transform))
		{

			// Near food the countdown runs five times faster, so a 5 s wait lasts 1 s.
			grow_rate = 5;
		}
		else
		{
			grow_rate = 1;
		}

		mVoiceWaitTime -= SoldanexTime.Dt * grow_rate;

		if (mVoiceWaitTime < 0)
		{
			//再生
			mVoice.clip = SoldanexRandom.PickFromArray(mVoiceArray);
			mVoice.Play();
			mVoiceWaitTime = Random.Range(4f, 6f);
		}
	}

	#region Gizoms

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;

		var anchor_size = Vector3.one * 10;
		Gizmos.DrawWireCube(mSuccessToAnchor.position, anchor_size);

		// In play mode this draws the cached flight endpoints, and in the editor it draws the
		// anchors themselves.
		if (Application.isPlaying)
		{
			Gizmos.DrawWireCube(mRunFromPos, anchor_size);
			Gizmos.DrawWireCube(mRunToPos, anchor_size);
			Gizmos.DrawLine(mRunFromPos, mRunToPos);
			return;
		}

		Gizmos.DrawWireCube(mRunFromAnchor.position, anchor_size);
		Gizmos.DrawWireCube(mRunToAnchor.position, anchor_size);
		Gizmos.DrawLine(mRunFromAnchor.position, mRunToAnchor.position);
	}
	#endregion
}
