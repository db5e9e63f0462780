/*
 * Records a player's recent positions so other code can ask where the player was some seconds ago.
 * StartTrail seeds 300 positions in a line behind the player. Update shifts in the rigidbody
 * position every 0.1 s of horizontal movement and adds up the x distance moved. GetTrailPosition
 * indexes back from the newest entry, and EndTrail stops recording but keeps the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerTrailer : CacheBehaviour
{
	List<Vector3> mTrailPosition;
	Rigidbody2D mTrailRigidbody;

	const float cTrailLapTime = 0.1f;

	const int cTrailCountMax = 300;

	const float cStartTrailSpeed = 100;

	public bool mIsDrawDebug;

	public void StartTrail(Rigidbody2D rigidbody, bool is_look_right)
	{
		mTrailRigidbody = rigidbody;
		mTrailPosition = new List<Vector3>();
		for (int i = cTrailCountMax - 1; i >= 0; i--)
		{
			// Added oldest first, 10 units apart on the side opposite the facing, so the newest
			// entry is the current position.
			mTrailPosition.Add(transform.position + i * 10 * Vector3.right * (is_look_right ? -1 : 1));
		}
	}

	public void EndTrail()
	{
		mTrailRigidbody = null;
	}

	/// <summary>
	/// time_diff秒前の位置を取得
	/// </summary>
	/// <param name="time_diff"></param>
	/// <returns></returns>
	public Vector3 GetTrailPosition(float time_diff)
	{
		// Each entry covers 0.1 s of movement: time_diff 0.35 gives itr 3, the fourth newest
		// entry. At 30 s or more the index runs past the list and the oldest entry is returned.
		var itr = (int)(time_diff / cTrailLapTime);

		//記録より前を参照しようとした場合は一番古い位置を返す
		var itr_reverse = (mTrailPosition.Count - 1) - itr;
		if (itr_reverse >= 0)
		{
			return mTrailPosition[itr_reverse];
		}
		else
		{
			Debug.LogError($"time_diff[{time_diff}]が大きすぎます");
			return mTrailPosition[0];
		}
	}

	float mLapDelayTime;

	/// <summary>
	/// 移動した距離
	/// 
	/// 座標を１つずらす前に、距離の累算
	/// </summary>
	float mTotalTrailDis;

	private void Update()
	{
		//Playerが速度０で移動停止中は記録停止
		if (mTrailRigidbody != null && !SoldanexMath.IsNearZero(mTrailRigidbody.velocity.x))
		{
			if (mLapDelayTime > cTrailLapTime)
			{
				mLapDelayTime -= cTrailLapTime;

				// Only the x distance between successive entries counts toward the total.
				var dis = Mathf.Abs((mTrailRigidbody.transform.position - mTrailPosition[mTrailPosition.Count - 1]).x);
				mTotalTrailDis += dis;

				//最初の位置を消す
				mTrailPosition.RemoveAt(0);
				//最後尾の位置にplayerの現在位置を足す
				mTrailPosition.Add(mTrailRigidbody.transform.position);
			}

			mLapDelayTime += SoldanexTime.Dt;
		}
	}

	/// <summary>
	/// TrailerからPlayerが動いた移動距離の総計取得
	/// </summary>
	public float GetTotalDis()
	{
		return mTotalTrailDis;
	}
}
