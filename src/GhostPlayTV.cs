/*
 * Ghost that clears once an object named GameController is in one place area and a Cup that
 * reports full water is in another. Each playable frame it first syncs its visibility with the
 * lamp and shows the steam only while visible, before any clear check runs. After clearing it
 * waits one second, then shows the target lamp, unlocks the switcher and turns on the switcher's
 * emission object.
 */
using System.Collections;
using UnityEngine;
using UniRx.Async;
using KuuLibrary;

public class GhostPlayTV : Ghost
{
  public Door targetDoor;
  public Lamp targetLamp;
  public Switcher targetSwitcher;
  public GameObject targetSwitcherEmission;
  public PlaceArea targetGamePlaceArea;
  public PlaceArea targetCupPlaceArea;
  public TV targetTV;
  //---

  //蒸気
  [SerializeField, Child("Steam")]
  private Transform steam;

  private IEnumerator openDoorCoroutine;


  protected override void Update()
  {
    if (!GameScene.Instance.IsPlayable()) return;

    CtrlVisibleWithLamp();

    UpdateVisibleSteam();

    if (IsCleared())
      return;

    if (!CheckGamePlaceArea())
      return;

    if (!CheckCupPlaceArea())
      return;

    Clear().Forget();

  }


  bool CheckGamePlaceArea()
  {
    return targetGamePlaceArea.IsPutObjByName("GameController");
  }

  bool CheckCupPlaceArea()
  {
    Cup cup = targetCupPlaceArea.TryGetPutObj<Cup>();
    // A missing cup and a cup that is not full both give false.
    if (cup && cup.IsWaterFull())
    {
      return true;
    }
    return false;
  }
  public override async UniTask Clear()
  {
    await base.Clear();

    await Util.DelayAction(1f, OpenDoor); // コループが終了するまで待つ

  }

  void OpenDoor()
  {
    // All three steps run together, so the lamp, the unlocked switcher and its emission appear on
    // the same frame.
    targetLamp.Show();
    targetSwitcher.Unlock();
    targetSwitcherEmission.SetActive(true);
  }
  void UpdateVisibleSteam()
  {
    if (IsVisible())
      steam.gameObject.SetActive(true);
    else
      steam.gameObject.SetActive(false);

  }
  void OnDisable()
  {
    if (openDoorCoroutine != null)
    {
      StopCoroutine(openDoorCoroutine);
    }
  }

}
