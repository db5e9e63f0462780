/*
 * Lays pooled wire sections from a neck point toward a base point. Init clones the Section0
 * template into a detached pool, and it must run first because it creates the list. UpdateWire
 * places sections 3 units apart and hides the rest once past the base. StoreSections hides them
 * all.
 */
using System.Collections.Generic;
using UnityEngine;

public class WireCtrl : CacheBehaviour
{
	[SerializeField] [Child( "Section0", true )] private Transform mSectionOrigin = null;
	private List<Transform> mSections = null;
	public AnimationCurve mCodeCurve = null;
	public float mCodeCurveLength = 0f;

	public void Init( int section_stock )
	{
		mSections = new List<Transform>();
		for( int i = 0; i < section_stock; i++ )
		{
			Transform section = Instantiate( mSectionOrigin, transform );
			section.gameObject.SetActive( false );
			section.parent = null;
			mSections.Add( section );
		}
	}

	public void StoreSections()
	{
		foreach( Transform section in mSections )
		{
			section.gameObject.SetActive( false );
		}
	}

	public void UpdateWire( Vector3 neck_pos, Vector3 base_pos )
	{
		float cur_x = neck_pos.x;
		bool is_right = ( cur_x < base_pos.x );
		bool is_cut = false;
		foreach( Transform section in mSections )
		{
			if( is_cut )
			{
				section.gameObject.SetActive( false );
			}
			else
			{
				section.gameObject.SetActive( true );
				float codet = Mathf.Abs( cur_x - neck_pos.x );
				// Height follows the curve near the neck and flattens to base height beyond
				// mCodeCurveLength. For example, with a length of 30, a section 15 units away uses
				// Evaluate(0.5).
				float codey = ( codet >= mCodeCurveLength ? 0f : mCodeCurve.Evaluate( 1f - ( codet / mCodeCurveLength ) ) );
				float cur_y = base_pos.y + ( neck_pos.y - base_pos.y ) * codey;
				// The x shift is half the 3-unit step, so each section sits between its point and
				// the next one.
				section.transform.position = new Vector3( cur_x, cur_y, neck_pos.z ) + new Vector3( is_right ? 1.5f : -1.5f, -1f );
				cur_x += ( is_right ? 3f : -3f );
				// The first section past the base is still shown, and the cut applies from the one
				// after it.
				is_cut = ( is_right ? ( cur_x > base_pos.x ) : ( cur_x < base_pos.x ) );
			}
		}
	}
}
