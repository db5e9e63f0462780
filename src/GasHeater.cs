/*
 * Gas heater run by a per-frame state machine with four states: off, heating up, on and cooling
 * down. mHeatRate blends the emission colour between the off and on colours. A touch starts
 * heating from off or from cooling, and starts cooling from any other state. Lock-on is allowed
 * only in the settled off and on states.
 */
using UnityEngine;

public class GasHeater : TouchCollectObjBase, IUseSm
{
	[SerializeField]
	[Child("Lamp", true)]
	private Lamp mLamp;

	[SerializeField]
	[Me(true)]
	private SmKeeperObj mSm;
	public SmKeeper GetSmKeeper() { return mSm.Get; }
	[SerializeField]
	[Child("Lamp_e", true)]
	private SpriteRenderer mEmission;
	public Color mEmissionColorOff;
	public Color mEmissionColorOn;

	/// <summary>
	/// Ranges from 0 for cold to 1 for fully hot, and the two delay states ramp it linearly.
	/// </summary>
	private float mHeatRate = 0.0f;
	
	const float cOffDelayTime = 2.0f;
	const float cOnDelayTime = 2.0f;

	protected override void Awake()
	{
		base.Awake();
		mLamp.Hide();
		mHeatRate = 0.0f;
		mEmission.color = Color.Lerp(mEmissionColorOff, mEmissionColorOn, mHeatRate);

		Sm.Set(this, ExeOff);
    }

	protected override void Update()
	{
		base.Update();
		Sm.Update(this);
	}

	public override bool CanLockOn()
	{
		if(!Sm.IsStateAny(this, ExeOff, ExeOn))
		{
			return false;
		}
		return base.CanLockOn();
	}

	public override void DoTouchAction()
	{
		CollectAndNoReaction();
		if (Sm.IsState(this, ExeOff))
        {
			Sm.Set(this, ExeOnDelay);
			Player.Instance.PlayAnimAction();
		}
		else if(Sm.IsState(this, ExeOffDelay))
		{
			Sm.Set(this, ExeOnDelay);
			Player.Instance.PlayAnimAction();
        }
		else
		{
			Sm.Set(this, ExeOffDelay);
			Player.Instance.PlayAnimAction();
        }
    }

	private void ExeOffDelay()
	{
		if (Sm.IsFirstStep(this))
		{
			AudioManager.gi().Play2dSe(SeList.GasHeaterOff);
            mLamp.Hide();
        }

		// Falls by Dt divided by 2 each frame, so a full cool-down takes 2 seconds; at 60 fps that
		// is about 0.0083 per frame.
		mHeatRate = KuuMath.Clamp(mHeatRate - KuuTime.Dt / cOffDelayTime, 0.0f, 1.0f);
        mEmission.color = Color.Lerp(mEmissionColorOff, mEmissionColorOn, mHeatRate);

        if (mHeatRate <= 0.0f)
		{
            AudioManager.gi().Play2dSe(SeList.GasHeaterFire, 0.5f);
            Sm.Set(this, ExeOff);
        }
    }

	private void ExeOff()
	{
		
	}

	private void ExeOnDelay()
	{
		if (Sm.IsFirstStep(this))
        {
            AudioManager.gi().Play2dSe(SeList.GasHeaterOn);
        }

        mHeatRate = KuuMath.Clamp(mHeatRate + KuuTime.Dt / cOnDelayTime, 0.0f, 1.0f);
		mEmission.color = Color.Lerp(mEmissionColorOff, mEmissionColorOn, mHeatRate);

        // Partial heat carries over. If a touch arrives during cooling at 0.5, heating resumes
        // from 0.5 and reaches 1 in about 1 second.
        if (mHeatRate >= 1.0f)
        {
			Sm.Set(this, ExeOn);
			AudioManager.gi().Play2dSe(SeList.GasHeaterFire, 0.5f);
		}
	}

	private void ExeOn()
	{
		if(Sm.IsFirstStep(this))
		{
			mLamp.Show();
		}
	}
}
