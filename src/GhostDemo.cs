/*
 * A ghost for scripted scenes: if cleared, it hides itself at init; when enabled it plays its
 * starting animation; each frame it fades its alpha and, unless turned off, follows lamp
 * visibility.
 */
using UnityEngine;

public class GhostDemo : GhostBase, ICharacterActor
{
	public string mInitialAnim = default;

	public bool mIsCtrlVisibleWithLamp = true;

	public override void Init()
	{
		base.Init();
		if (mIsCleared)
		{
			gameObject.SetActive(false);
		}
		mIsExist = gameObject.activeSelf;
		ResetAlpha();
	}

	void OnEnable()
	{
		if (mAnim && !string.IsNullOrEmpty(mInitialAnim))
		{
			mAnim.Play(mInitialAnim);
		}
	}

	void Update()
	{
		CtrlAlpha();
		if (!IsExistAndNotCleared())
		{
			return;
		}
		if (mIsCtrlVisibleWithLamp)
		{
			CtrlVisibleWithLamp();
		}
	}
}
