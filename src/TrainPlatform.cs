/*
 * A gate for a train platform. Open plays the arrival animation and then opens the boarding door,
 * and GoTrain plays the departure animation. The at-platform flag, which every entry point sets or
 * clears, chooses the idle animation on enable. Close only clears the flag.
 */
using UnityEngine;
using UniRx.Async;

public class TrainPlatform : CacheBehaviour, IGate
{
	[SerializeField] [Me( true )] private Animator mAnimator = null;
	[SerializeField] [Me( true )] private MovePerspective mPers = null;
	[SerializeField] [Child( "Body/ToTrain1", true )] private EnterTrainDoor mEnterDoor = null;
	private bool mIsAtPlatform = false;

	public UniTask Close()
	{
		CloseNoReaction();
		return Task.Done;
	}

	public void CloseNoReaction()
	{
		mIsAtPlatform = false;
		//ドアはOpen側のアニメーションで自動で閉まるため、自身でアニメーションを追加しない
	}

	public bool IsOpen()
	{
		return mIsAtPlatform;
	}

	public async UniTask Open()
	{
		mIsAtPlatform = true;
		AudioManager.gi().Play2dSe( "train_stop", 1f, 1f );
		mAnimator.Play( "OutToIn" );
		// The wait also ends if the object goes inactive, since the animation then stops
		// advancing.
		await UniTask.WaitUntil( () => ( gameObject.activeInHierarchy == false || KuuAnim.IsEndAnim( mAnimator, "OutToIn" ) ) );
		await mEnterDoor.Open();
	}
	
	public async UniTask GoTrain()
	{
		mIsAtPlatform = false;
		AudioManager.gi().Play2dSe( "train_start", 1f, 1f );
		mAnimator.Play( "InToGo" );
		await UniTask.WaitUntil( () => ( gameObject.activeInHierarchy == false || KuuAnim.IsEndAnim( mAnimator, "InToGo" ) ) );
		//ドアはOpen側のアニメーションで自動で閉まるため、自身でアニメーションを追加しない
	}

	public void OpenNoReaction()
	{
		mIsAtPlatform = true;
		// Sets the door open directly, skipping both animations.
		mEnterDoor.OpenNoReaction();
	}

	private void OnEnable()
	{
		if( mIsAtPlatform )
		{
			mAnimator.Play( "IdleIn" );
		}
		else
		{
			mAnimator.Play( "IdleOut" );
		}
	}
}
