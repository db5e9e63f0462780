/*
 * Holdable that never counts as a valid collect, so holding it shows no collect monologue.
 */
using UnityEngine;

public class HouseQte3Light : HoldableObject
{
	public override bool IsValidCollect()
	{
		return false;
	}
}
