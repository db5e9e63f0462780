/*
 * Gives callers the end-credit canvas's roll controller, finish panel, submit icon and intro
 * timeline, and switches a holder of particle effects on and off. Start activates the holder, stop
 * halts the particles inside it, and deactivate hides the holder outright.
 */
using UnityEngine;
using UnityEngine.Playables;

public class CanvasEndCredit : CacheBehaviour
{
	[SerializeField] [Child("CreditRollCtrl")] private CreditRollCtrl mCreditRollCtrl;
	[SerializeField] [Child("FinPanel")] private KuiComponent mFinPanel;
	[SerializeField] [Child("SubmitIcon")] private KuiComponent mFinSubmitIcon;
	[SerializeField] [Child("IntroTimeline")] private PlayableDirector mIntroTimeline;
	[SerializeField] [Child("RandomParticleHolder")] private Transform mRandomParticleHolder;
	/// <summary>
	/// Set only when TryStartRandomParticle itself activated the holder, so TryStopRandomParticle
	/// does nothing if the holder was already active beforehand.
	/// </summary>
	private bool mIsPlayingRandomParticle;

	public CreditRollCtrl GetCreditRollCtrl()
	{
		return mCreditRollCtrl;
	}

	public KuiComponent GetFinPanel()
	{
		return mFinPanel;
	}

	public KuiComponent GetFinSubmitIcon()
	{
		return mFinSubmitIcon;
	}

	public PlayableDirector GetIntroTimeline()
	{
		return mIntroTimeline;
	}

	public void TryStartRandomParticle()
	{
		if(!mRandomParticleHolder.gameObject.activeSelf)
		{
			mRandomParticleHolder.gameObject.SetActive(true);
			mIsPlayingRandomParticle = true;
		}
	}

	public void TryStopRandomParticle()
	{
		if(mIsPlayingRandomParticle)
		{
			// Stop with Unity's default behaviour ends emission but lets particles already emitted
			// live out, and the holder stays active; DeactivateRandomParticle hides them at once.
			KuuTrans.RecursiveProcess(mRandomParticleHolder, tran =>
			{
				if(tran.TryGetComponent(out ParticleSystem ps))
				{
					ps.Stop();
				}
			});
			mIsPlayingRandomParticle = false;
		}
	}

	public void DeactivateRandomParticle()
	{
		mRandomParticleHolder.gameObject.SetActive(false);
		mIsPlayingRandomParticle = false;
	}
}
