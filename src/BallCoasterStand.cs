using System;
using UnityEngine;
using UniRx.Async;

public class BallCoasterStand : TouchObjBase, IUseStartDemo
{
	public Vector3 mStandOffset = Vector3.zero;
	public HoldableObject mBlackLight = null;
	[SerializeField] [Brother( "LightFocus", true )] private Transform mLightFocus = null;
	[SerializeField] [Parent( true )] private BallCoaster mHost = null;
	private bool mIsStanding = false;
	private Vector3 mVel = Vector3.zero;
	private const float cAccel = 400f;
	private const float cMaxVel = 20f * 3f;

	protected override void Awake()
	{
		base.Awake();
		mLightFocus.gameObject.SetActive( false );
	}

	public override bool CanTouchWhenHold()
	{
		return true;
	}

	public override bool CanLockOn()
	{
		if( mIsStanding )
		{
			return false;
		}
		return base.CanLockOn();
	}

	public override void DoTouchAction()
	{
		if( !mIsStanding )
		{
			GetOn().Forget();
		}
	}

	private async UniTask GetOn()
	{
		await SingletonMonoBehaviour<GameScene>.Instance.StartDemo( this );
		Player.Instance.StartBind( true );
		ICharacterActor chara = Player.Instance;
		await UniTask.Yield();
		await ActorUtil.WalkToTarget( chara, transform.position.x, 150f, true );
		chara.LookDir( true );
		AudioManager.gi().Play2dSe( "touch", 1f, 1f );
		Player.Instance.WarpPosition( transform.position + mStandOffset );
		SingletonBehaviourInScene<MainCamera>.gi().poser.StartFollow2d( new LitTransTarget( mHost.transform ) );
		await SingletonBehaviourInScene<MainCamera>.gi().poser.WaitForStable();
		mIsStanding = true;
		if( Player.Instance.IsHoldObj( mBlackLight ) )
		{
			mLightFocus.gameObject.SetActive( true );
		}
		await SingletonMonoBehaviour<GameScene>.Instance.EndDemo( this );
		Player.Instance.SetSmallLandObj( this );
	}

	private async UniTask GetOff()
	{
		ActionGuideCtrl.gi().HideGuide();
		await SingletonMonoBehaviour<GameScene>.Instance.StartDemo( this );
		SingletonBehaviourInScene<MainCamera>.gi().poser.StartFollow2d( Player.Instance );
		await SingletonBehaviourInScene<MainCamera>.gi().poser.WaitForStable();
		await UniTask.Yield();
		Player.Instance.WarpPosition( transform.position.x );
		Player.Instance.EndBind();
		mIsStanding = false;
		mLightFocus.gameObject.SetActive( false );
		mVel = Vector3.zero;
		await SingletonMonoBehaviour<GameScene>.Instance.EndDemo( this );
		Player.Instance.ClearSmallLandObj( this );
	}

	protected override void Update()
	{
		base.Update();
		if( !SingletonMonoBehaviour<GameScene>.Instance.IsPlayable() ) return;

		if( mIsStanding )
		{

						float myHorizontal = SingletonBehaviourCreateDontDestroy<MyInput>.gi().GetHorizontalRaw();
			float myVertical = SingletonBehaviourCreateDontDestroy<MyInput>.gi().GetVerticalRaw();
			
			if( mLightFocus.gameObject.activeSelf )
			{
				ActionGuideCtrl.gi().TryShowGuide( Player.Instance, eActionTips.LightUp );
				Vector3 target_vel = KuuVec.LimitLength( new Vector3( myHorizontal, myVertical, 0f ), 1f ) * cMaxVel;
				Vector3 vel_diff = target_vel - mVel;
				if( !KuuVec.IsNearZero( vel_diff, 0.0001f ) )
				{
					Vector3 remain_diff = vel_diff - vel_diff.normalized * cAccel * KuuTime.Dt;
					if( Vector3.Dot( remain_diff, vel_diff ) <= 0f )
					{
						remain_diff = Vector3.zero;
					}
					mVel = target_vel - remain_diff;
				}
				mLightFocus.position = mHost.LimitScreenBounds( mLightFocus.position + mVel * KuuTime.Dt );
			}
			if( KuuMath.IsNearZero( myHorizontal, 0.0001f ) && KuuMath.IsNearZero( myVertical, 0.0001f ) )
			{
				ActionTipsCtrl.gi().TryKeepShowActionTips(eActionTips.GetOff, "DoAction" );
			}
			else
			{
				ActionTipsCtrl.gi().TryHideActionTips();
			}
			if( SingletonBehaviourCreateDontDestroy<MyInput>.gi().GetButtonDown("DoAction") || SingletonBehaviourCreateDontDestroy<MyInput>.gi().GetButtonDown( "CancelAction" ) )
			{
				GetOff().Forget();
			}
		}
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
#if UNITY_EDITOR
		Gizmos.color = Color.red;
		KuuGizmos.DrawLocalWireSphere( transform, mStandOffset, 5f );
#endif
	}

	public UnityEngine.Object GetContext()
	{
		return this;
	}
}
