/*
 * Ghost that clears once it can act and the player is near while grabbing the wanted GrabObject,
 * which must be active.
 */
using UnityEngine;

public class GhostWantGrabItem : Ghost
{
  public GrabObject mWantItem;

  protected override void Update()
  {
    base.Update();


    if (!IsCanAction())
      return;


    if (GhostUtil.CalcIsItemBringGrab(this, mWantItem))
    {
      Clear();
    }
  }

}
