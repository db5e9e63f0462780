/*
 * Holdable that never counts as a valid collect, so holding it shows no collect monologue.
 */
using UnityEngine;

public class ToiletPaperEmpty : HoldableObject
{
	public override bool IsValidCollect()
	{
		return false;
	}
}
