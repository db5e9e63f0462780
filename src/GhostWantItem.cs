/*
 * Ghost that clears when the wanted item is put in its place area, or when the player brings it
 * near, unless mIsOnlyByPlaceArea limits clearing to the place area.
 */
using UnityEngine;
using UniRx.Async;

public class GhostWantItem : Ghost
{
  public HoldableObject mWantItem;
  public PlaceArea mItemPutPlaceArea;
  public bool mIsOnlyByPlaceArea;

  protected override void Update()
  {
    base.Update();


    if (!IsCanAction())
      return;


    if (!mIsOnlyByPlaceArea && GhostUtil.CalcIsItemBring(this, mWantItem))
    {
      Clear().Forget();
    }
    else if (mItemPutPlaceArea != null && mItemPutPlaceArea.IsPutObj(mWantItem))
    {
      Clear().Forget();
    }
  }

}
