/*
 * Scrolls the scenery outside the train window and runs the transitions that replace it. Update
 * scrolls the current scenery and the mountain layer every frame. It also scrolls the tunnel or
 * rail bridge and the light mask anchor while a transition has flagged them. ChangeBack and
 * ShowRailBridge slide a foreground piece and mask across the camera, hold it for four seconds
 * while it repeats, then slide it out. ChangeBack also swaps the scenery and dims ambient light in
 * between. ArrivalTrain eases the scroll speed down to zero.
 */
using UnityEngine;
using UniRx.Async;

public class TrainBackCtrl : CacheBehaviour
{
	[SerializeField] [Child("OutsideTown", true)] private SpriteRenderer mTown = null;
	[SerializeField] [Child("OutsideTunnel", true)] private SpriteRenderer mTunnel = null;
	[SerializeField] [Child("OutsideCountryside", true)] private SpriteRenderer mCountryside = null;
	[SerializeField] [Child("OutsideMountain", true)] private SpriteRenderer mMountain = null;
	[SerializeField] [Child("RailBridge", true)] private SpriteRenderer mRailBridge = null;
	[SerializeField] private ShiftedLight mShiftedLight = null;
	/// <summary>
	/// This is a progress name. Once that progress is done, OnEnable starts on the countryside with
	/// the train stopped.
	/// </summary>
	[EnumString( typeof( StageProgress ) )]
	public string mClearedProgress = null;
	private const float cSpeedNormal = 120f;
	private const float cSpeedMountain = 20f;
	private const float cSpeedTunnel = 1500f;
	/// <summary>
	/// Duration in seconds of the short cover and mask slides.
	/// </summary>
	private const float cTimeEaseCover = 0.1f;
	private float mSpd = cSpeedNormal;
	private SpriteRenderer mCurrent = null;
	private Transform mRailBridgeMask = null;
	private Sprite mRailBridgeSprite = null;
	private float mRepeatWidth = 0f;
	/// <summary>
	/// Set while a tunnel or bridge is held in view, so Update keeps scrolling it at tunnel speed.
	/// </summary>
	private bool mIsEaseBackRepeat = false;
	/// <summary>
	/// Set between the mask sliding in and sliding out, so Update scrolls the mask anchor.
	/// </summary>
	private bool mIsRailMaskRepeat = false;

	public override bool InitCache()
	{
		base.InitCache();
		// Looks the light up by name under the enclosing stage area, overwriting any serialized
		// reference.
		mShiftedLight =KuuComp.TryGet<ShiftedLight>(this,KuuTrans.FindRecursiveByName(StageArea.FindInParent( this ).transform,"ShiftedLight"));
		return true;
	}

	public void Init()
	{
	}

	private void OnEnable()
	{
		if( SingletonMonoBehaviour<GameScene>.Instance.IsDoneProgress( mClearedProgress ) )
		{
			SetupBack( mCountryside );
			// Speed is zeroed after SetupBack because SetupBack resets it to normal speed.
			mSpd = 0f;
			return;
		}
		SetupBack( mTown );
		mSpd = cSpeedNormal;
	}

	private void SetupBack( SpriteRenderer back )
	{
		// Hides the previous scenery so that only the new one is active.
		if( mCurrent != null )
		{
			mCurrent.gameObject.SetActive( false );
		}
		mCurrent = back;
		mRepeatWidth = mCurrent.sprite.rect.width;
		mSpd = cSpeedNormal;
		mCurrent.gameObject.SetActive( true );
	}

	private void Update()
	{
		MoveRepeatBack( mCurrent, mSpd );
		// The mountain layer moves at 20/120 of the main speed, which is 20 units per second at
		// normal speed.
		MoveRepeatBack( mMountain, ( mSpd * cSpeedMountain / cSpeedNormal ) );
		if( mIsEaseBackRepeat )
		{
			if( mTunnel.gameObject.activeInHierarchy )
			{
				MoveRepeatBack( mTunnel, cSpeedTunnel );
			}
			if( mRailBridge.gameObject.activeInHierarchy )
			{
				MoveRepeatBack( mRailBridge, cSpeedTunnel );
			}
		}
		if( mIsRailMaskRepeat && mRailBridgeMask )
		{
			// The mask anchor wraps every third of the bridge sprite's width.
			MoveRepeatBack( mRailBridgeMask.transform, ( mRailBridgeSprite.rect.width * 1f / 3f ), cSpeedTunnel );
		}
	}

	private static void MoveRepeatBack( SpriteRenderer back, float spd )
	{
		MoveRepeatBack( back.transform, back.sprite.rect.width, spd );
	}
	private static void MoveRepeatBack( SpriteMask mask, float spd )
	{
		MoveRepeatBack( mask.transform, mask.sprite.rect.width, spd );
	}

	/// <summary>
	/// Moves right by spd × Dt and, once past half the width, jumps back by one full width. For
	/// example, with width 100, x 49 moving by 2 becomes 51 and then -49.
	/// </summary>
	private static void MoveRepeatBack( Transform back_trans, float repeat_width, float spd )
	{
		KuuTrans.localX( back_trans, ( back_trans.localPosition.x + spd * KuuTime.Dt ) );
		if( back_trans.localPosition.x >= ( repeat_width * 0.5f ) )
		{
			KuuTrans.localX( back_trans, ( back_trans.localPosition.x - repeat_width ) );
		}
	}

	public async UniTask ChangeBack( string back_name )
	{
		SpriteRenderer next_back;
		// An unknown name logs an error and returns before any mask or lighting change.
		if( back_name == "countryside" )
		{
			next_back = mCountryside;
		}
		else if( back_name == "town" )
		{
			next_back = mTown;
		}
		else
		{
			Debug.LogErrorFormat( this, $"{back_name} is invalid back_name for TrainBackCtrl.");
			return;
		}
		Transform tunnel_cover_mask = mShiftedLight.GetMaskAnchor();
		mShiftedLight.StartMaskTunnelCover( out var tunnel_cover_sprite );
		
		Color ambientLightColor;
		Color tunnelColor;
		ambientLightColor = RenderSettings.ambientLight;
		tunnelColor = RenderSettings.ambientLight;
		// Tunnel ambient light is 30% of the current ambient, and the captured original is
		// restored on the way out.
		tunnelColor *= 0.3f;

		// No cover sprite is used here, so the cover width is 0.
		await EaseInBackCoverMask( mTunnel, null, 0f, tunnel_cover_mask, tunnel_cover_sprite.rect.width, tunnelColor );
		mIsEaseBackRepeat = true;
		// The scenery is swapped while the tunnel is held across the view.
		SetupBack( next_back );
		await KuuTime.Wait( 4f );
		mIsEaseBackRepeat = false;
		await EaseOutBackCoverMask( mTunnel, null, 0f, tunnel_cover_mask, tunnel_cover_sprite.rect.width, ambientLightColor );
	}

	public async UniTask ShowRailBridge()
	{
		await KuuTime.Wait( 1f );
		Transform bridge_mask = mShiftedLight.GetMaskAnchor();
		mRailBridgeMask = bridge_mask;
		mShiftedLight.StartMaskBridge( out mRailBridgeSprite );
		// A null ambient color leaves the lighting unchanged for the bridge.
		await EaseInBackCoverMask( mRailBridge, null, 0f, bridge_mask, mRailBridgeSprite.rect.width, null );
		mIsEaseBackRepeat = true;
		await KuuTime.Wait( 4f );
		mIsEaseBackRepeat = false;
		await EaseOutBackCoverMask( mRailBridge, null, 0f, bridge_mask, mRailBridgeSprite.rect.width, null );
		// Clearing the anchor stops Update from scrolling it.
		mRailBridgeMask = null;
	}

	private async UniTask EaseInBackCoverMask( SpriteRenderer back, SpriteRenderer cover, float cover_width, Transform mask, float mask_width, Color? ambientColor )
	{
		back.gameObject.SetActive( true );
		if( cover )
		{
			cover.gameObject.SetActive( true );
		}
		if( ambientColor != null )
		{
			RenderSettings.ambientLight = ambientColor.GetValueOrDefault();
		}
			
		float back_pic_width = back.size.x;
		float camera_half_width = SingletonBehaviourInScene<MainCamera>.gi().GetCameraHalfWidth();
		// The start position puts the back's right edge at the camera's left edge. The back then
		// ends centered on the camera.
		float back_start_x = ( SingletonBehaviourInScene<MainCamera>.gi().transform.position.x - back_pic_width * 0.5f - camera_half_width );
		float back_end_x = ( SingletonBehaviourInScene<MainCamera>.gi().transform.position.x );

		float cover_start_x = ( -cover_width * 0.5f - camera_half_width );
		float cover_end_x = ( 0f );
		// The mask starts its own width plus half the camera width left of the camera and travels
		// one full camera width.
		float mask_start_x = ( SingletonBehaviourInScene<MainCamera>.gi().transform.position.x - mask_width - camera_half_width );
		float mask_end_x = ( mask_start_x + camera_half_width * 2f );

		await EaseBackCoverMask( back, cover, mask, back_start_x, back_end_x, cover_start_x, cover_end_x, mask_start_x, mask_end_x, false );
	}

	private async UniTask EaseOutBackCoverMask( SpriteRenderer back, SpriteRenderer cover, float cover_width, Transform mask, float mask_width, Color? ambientColor )
	{
		float back_pic_width = back.size.x;
		float camera_half_width = SingletonBehaviourInScene<MainCamera>.gi().GetCameraHalfWidth();
		float back_start_x = ( back.transform.position.x );
		// Slides right until the left edge passes the camera's right edge, provided the back
		// starts centered as EaseIn leaves it.
		float back_end_x = ( back.transform.position.x + back_pic_width * 0.5f + camera_half_width );

		float cover_start_x = ( cover != null ? cover.transform.localPosition.x : 0f );
		float cover_end_x = ( cover_width * 0.5f + camera_half_width );
		float mask_start_x = ( mask.transform.position.x );
		float mask_end_x = ( SingletonBehaviourInScene<MainCamera>.gi().transform.position.x + camera_half_width );

		await EaseBackCoverMask( back, cover, mask, back_start_x, back_end_x, cover_start_x, cover_end_x, mask_start_x, mask_end_x, true );

		back.gameObject.SetActive( false );
		if( cover )
		{
			cover.gameObject.SetActive( false );
		}
		if( ambientColor != null )
		{
			RenderSettings.ambientLight = ambientColor.GetValueOrDefault();
		}
		mShiftedLight.HideMask();
	}

	private async UniTask EaseBackCoverMask( SpriteRenderer back, SpriteRenderer cover, Transform mask, float back_start_x, float back_end_x, float cover_start_x, float cover_end_x, float mask_start_x, float mask_end_x, bool is_out )
	{
		float camera_half_width = SingletonBehaviourInScene<MainCamera>.gi().GetCameraHalfWidth();
		// The back travels at tunnel speed. For example, 1500 units at 1500 per second takes one
		// second.
		float back_time = Mathf.Abs( ( back_end_x - back_start_x ) / cSpeedTunnel );
		
		if( is_out )
		{
			UniTask back_task = EaseBack( back_time, back, back_start_x, back_end_x ); 
			// The 0.1-second cover and mask slides start this long before the back finishes, so
			// all three end together.
			await KuuTime.Wait( back_time - cTimeEaseCover );

			mIsRailMaskRepeat = false;
			if( cover )
			{
				SingletonMonoBehaviour<GameScene>.Instance.DisableTemporaryAllDark();
			}

			cover_start_x = ( cover != null ? cover.transform.localPosition.x : 0f );
			var cover_task = EaseCover( cTimeEaseCover, cover, cover_start_x, cover_end_x );
			var mask_task = EaseMask( cTimeEaseCover, mask, mask_start_x, mask_end_x );
			await Task.WaitAll( new UniTask[] { back_task, cover_task, mask_task } );
		}
		else
		{
			UniTask back_task = EaseBack( back_time, back, back_start_x, back_end_x ); 
			
			// Snaps the cover and mask to their start points at once. They slide in after the back
			// has moved half a camera width.
			if( cover )
			{
				KuuTrans.localX( cover.transform, cover_start_x );
			}
			if( mask )
			{
				KuuTrans.x( mask.transform, mask_start_x );
			}
			// For example, a camera half width of 480 gives a wait of 0.32 seconds.
			await KuuTime.Wait( camera_half_width / cSpeedTunnel );
			var cover_task = EaseCover( cTimeEaseCover, cover, cover_start_x, cover_end_x );
			var mask_task = EaseMask( cTimeEaseCover, mask, mask_start_x, mask_end_x );
			await Task.WaitAll( new UniTask[] { cover_task, mask_task } );
			// Mask repeating begins only after the mask has finished sliding in.
			mIsRailMaskRepeat = true;
			if( cover )
			{
				SingletonMonoBehaviour<GameScene>.Instance.EnableTemporaryAllDark();
			}

			// Returns only after the back reaches its end, which can be after the cover and mask
			// have finished.
			await back_task;
		}
	}

	private static UniTask EaseBack( float time, SpriteRenderer back, float back_start_x, float back_end_x )
	{
		return Task.ForNrm( time, ( time_nrm ) =>
		{
			KuuTrans.x( back.transform, Mathf.Lerp( back_start_x, back_end_x, time_nrm ) );
		});
	}

	private static UniTask EaseCover( float time, SpriteRenderer cover, float cover_start_x, float cover_end_x )
	{
		return Task.ForNrm( cTimeEaseCover, ( time_nrm ) =>
		{
			// A null cover is allowed, and the tween then moves nothing.
			if( cover )
			{
				KuuTrans.localX( cover.transform, Mathf.Lerp( cover_start_x, cover_end_x, time_nrm ) );
			}
		});
	}

	private static UniTask EaseMask( float time, Transform mask, float mask_start_x, float mask_end_x )
	{
		return Task.ForNrm( cTimeEaseCover, ( time_nrm ) =>
		{
			if( mask )
			{
				KuuTrans.x( mask, Mathf.Lerp( mask_start_x, mask_end_x, time_nrm ) );
			}
		});
	}

	public async UniTask ArrivalTrain()
	{
		// Captures the speed at call time, so the lerp starts from it rather than from the value
		// it is overwriting.
		float from_spd = mSpd;
		await Task.ForNrm( 5f, ( time_nrm ) =>
		{
			mSpd = Mathf.Lerp( from_spd, 0f, time_nrm );
			// The camera's speed rate falls from 1 to 0 in step with the scroll speed over five
			// seconds.
			SingletonBehaviourInScene<MainCamera>.gi().SetTrainSpeedRate( 1f-time_nrm );
		});
	}
}
