/*
 * Keeps a press count that belongs to the current GameScene; IsPushMany is true on presses 5, 10,
 * 15 and so on, and never at zero.
 */
using UnityEngine;

public class InterphoneCounter : CacheBehaviour
{
	private int mPushCount;

	private const int cPushCountMany = 5;

	public static InterphoneCounter gi()
	{
		return SingletonMonoBehaviour<GameScene>.Instance.GetInterphoneCounter();
	}

	public void AddCount()
	{
		mPushCount++;
	}

	public bool IsPushMany()
	{
		if (mPushCount > 0)
		{
			return mPushCount % cPushCountMany == 0;
		}
		return false;
	}
}
