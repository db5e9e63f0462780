/*
 * Holdable fish food with no behaviour beyond the base class.
 */
using UnityEngine;

public class FishFood : HoldableObject
{
}
