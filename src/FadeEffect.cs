/*
 * Fades a full-screen image by changing only its alpha, either instantly or over time through
 * Task.ForNrm, with Show raising alpha and Hide lowering it.
 */
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class FadeEffect : CacheBehaviour
{
	[SerializeField] [Me] private Image mImage;

	public void HideNow()
	{
		mImage.color = mImage.color.ColorWithAlpha(0.0f);
	}

	public void ShowNow()
	{
		mImage.color = mImage.color.ColorWithAlpha(1.0f);
	}
	
	public async UniTask Show(float time = 0.25f)
	{
		// A negative duration falls back to the 0.25 second default rather than being used.
		if(time < 0.0f)
		{
			time = 0.25f;
		}

		await Task.ForNrm(time, t =>
		{
			mImage.color = mImage.color.ColorWithAlpha(t);
		});
	}

	public async UniTask Hide(float time = 0.25f)
	{
		if(time < 0.0f)
		{
			time = 0.25f;
		}
		
		await Task.ForNrm(time, t =>
		{
			mImage.color = mImage.color.ColorWithAlpha(1.0f - t);
		});
	}
}
