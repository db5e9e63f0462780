/*
 * Touching collects the object, then runs the subclass start action; if that reports success, the
 * end action is scheduled endTime seconds later. While an end is pending, later touches still
 * collect but do not restart the action. The pending coroutine is stopped on disable and handed
 * back to StartCoroutine on enable.
 */
using UnityEngine;
using System.Collections;


public abstract class AutoTurnOffObject : TouchCollectObjBase
{
	protected float endTime;
	private IEnumerator endActionCoroutin = null;

	public override void DoTouchAction()
	{
		CollectAndReaction();

		if( endActionCoroutin != null ){ return; }

		if( OnStartAction() )
		{
			endActionCoroutin = Util.DelayAction( endTime, OnEndCoroutine );
			StartCoroutine( endActionCoroutin );
		}
	}

	protected abstract bool OnStartAction();
	protected abstract void OnEndAction();
	private void OnEndCoroutine()
	{
		OnEndAction();
		endActionCoroutin = null;
	}

	private void OnDisable()
	{
		if( endActionCoroutin != null )
		{
			StopCoroutine( endActionCoroutin );
		}
	}

	private void OnEnable()
	{
		if( endActionCoroutin != null )
		{
			StartCoroutine( endActionCoroutin );
		}
	}
}
