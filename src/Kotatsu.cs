/*
 * Holds a connected flag, false at start, which other code sets and reads.
 */
using UnityEngine;

public class Kotatsu : CacheBehaviour
{
	private bool mIsConnected;

	public void Disconnected()
	{
		mIsConnected = false;
	}

	public void Connected()
	{
		mIsConnected = true;
	}

	public bool IsConnected()
	{
		return mIsConnected;
	}
}
