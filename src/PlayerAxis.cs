/*
 * Holds the latest two-axis input values pushed in by Update and answers direction queries from
 * them. Any nonzero value counts, with no dead zone, so an X of 0.01 makes both HasX and HasRight
 * true.
 */
using UnityEngine;

/**************************************************
 * プレイヤーの入力を読みとるスクリプト
 **************************************************/
public class PlayerAxis
{
	private float mX;
	private float mY;

	public float X
	{
		get { return this.mX; }
	}

	public float Y
	{
		get { return this.mY; }
	}

	public bool HasX
	{
		get { return X != 0.0f; }
	}

	public bool HasY
	{
		get { return Y != 0.0f; }
	}

	public bool HasRight
	{
		get { return 0.0f < this.X; }
	}
	public bool HasLeft
	{
		get { return this.X < 0.0f; }
	}
	
	public bool HasUp
	{
		get { return 0.0f < this.Y; }
	}
	public bool HasDown
	{
		get { return this.Y < 0.0f; }
	}

	public void Update(float x, float y)
	{
		this.mX = x;
		this.mY = y;
	}
}
/** PlayerAxis **/
