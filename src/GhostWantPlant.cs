/*
 * Ghost that clears once its dry plant reports being wet and is either brought near by the player
 * or put in the given place area; a plant that is not wet never clears it.
 */
using UnityEngine;
using UniRx.Async;

public class GhostWantPlant : Ghost
{
  public PlantDry mWantItem;
  public PlaceArea mItemPutPlaceArea;

  protected override void Update()
  {
    base.Update();


    if (!IsCanAction())
      return;

    //水やり済みで
    if (mWantItem.IsWet())
    {
      if (GhostUtil.CalcIsItemBring(this, mWantItem))
      {
        Clear().Forget();
      }
      else if (mItemPutPlaceArea != null && mItemPutPlaceArea.IsPutObj(mWantItem))
      {
        Clear().Forget();
      }
    }
  }

}
