/*
 * Collectable box whose touch calls CollectAndReaction, with needLamp cleared after base.Awake.
 */
using UnityEngine;

public class FireHydrantBox : TouchCollectObjBase
{
	//-------------------------------------------------
	//
	//-------------------------------------------------
	protected override void Awake()
	{
		base.Awake();
		needLamp = false;
	}

	//-------------------------------------------------
	//
	//-------------------------------------------------
	public override void DoTouchAction()
	{
		CollectAndReaction();
	}
}
