/*
 * In edit mode as well as play mode, the object passes its serialized homography to the renderer's
 * shared material at start, unless the matrix equals the default.
 */
using UnityEngine;

[ExecuteAlways]
public class TrapezoidMesh : CacheBehaviour
{
	[SerializeField] private Vector3[] vertices = null;
	[SerializeField] private Matrix4x4 homography = new Matrix4x4();

	private void Start()
	{
		UpdateMaterial();
	}

	private void UpdateMaterial()
	{
		Material material = GetComponent<MeshRenderer>().sharedMaterial ;
		if( material )
		{
			if( homography != new Matrix4x4() )
			{
				material.SetMatrix( "_Homography", homography );
			}
		}
	}

	/// <summary>
	/// Builds the projective map that sends (0,0) to p0, (1,0) to p3, (0,1) to p1 and (1,1) to p2.
	/// The values a13 and a23 are the perspective terms in the bottom row.
	/// </summary>
	private Matrix4x4 CalcHomography( Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3 )
	{
		float a1 = p0.x - p1.x + p2.x - p3.x;
		float a2 = p0.y - p1.y + p2.y - p3.y;
		float a3 = p1.x - p2.x;
		float a4 = p3.x - p2.x;
		float a5 = p1.y - p2.y;
		float a6 = p3.y - p2.y;
		// a7 is the cross product of p1-p2 and p3-p2, so it is zero when those three points are
		// collinear.
		float a7 = a5 * a4 - a3 * a6;
		float a13 = ( a1 * a5 - a2 * a3 ) / a7;
		float a23 = ( a2 * a4 - a1 * a6 ) / a7;
		float[] elements = new float[]
		{
			p3.x * a13 - p0.x + p3.x, p1.x * a23 - p0.x + p1.x, p0.x,
			p3.y * a13 - p0.y + p3.y, p1.y * a23 - p0.y + p1.y, p0.y,
			a13, a23
		};
		Matrix4x4 matrix = Matrix4x4.identity;
		matrix.m00 = elements[ 0 ];
		matrix.m01 = elements[ 1 ];
		matrix.m02 = elements[ 2 ];
		matrix.m10 = elements[ 3 ];
		matrix.m11 = elements[ 4 ];
		matrix.m12 = elements[ 5 ];
		matrix.m20 = elements[ 6 ];
		matrix.m21 = elements[ 7 ];
		matrix.m22 = 1f;
		return matrix;
	}
}
