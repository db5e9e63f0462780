/*
 * Moving baggage with no behaviour of its own beyond the base.
 */
using UnityEngine;

public class Drawing : MovingBaggage
{
}
