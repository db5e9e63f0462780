/*
 * Holdable that adds nothing to the base behaviour.
 */
using UnityEngine;

public class ToiletPaper : HoldableObject
{
}
