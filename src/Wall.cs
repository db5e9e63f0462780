/*
 * Each late frame, the object turns about its y axis by an angle taken from the main camera's x
 * offset.
 */
using UnityEngine;

public class Wall : MonoBehaviour
{
	private void Start()
	{
	}

	private void LateUpdate()
	{
		float rotate = CalcPosition();
		if( transform.localEulerAngles.y != rotate )
		{
			transform.localRotation = Quaternion.Euler( transform.localEulerAngles.x, rotate, transform.localEulerAngles.z );
		}
	}

	private float CalcPosition()
	{
		// For example, a camera 280 units to the right with CorrectMoving at 280 gives atan2(280,
		// 280), which is 45 degrees.
		return Mathf.Atan2( ( Camera.main.transform.position.x - transform.position.x ), CorrectMoving ) * Mathf.Rad2Deg;
	}

	public float CorrectMoving = 280f;
}
