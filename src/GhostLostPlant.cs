/*
 * Clears the level once a PlantSmall object is in targetPlaceArea. The check runs every frame
 * until the ghost reports cleared, and Clear also calls GameScene.ClearLevel.
 */
using UnityEngine;
using KuuLibrary;
using KuuStandard;
using UniRx.Async;
using Constant;

public class GhostLostPlant : Ghost
{
    public PlaceArea targetPlaceArea;

    protected override void Update()
    {
        base.Update();

        if (IsCleared())
        {
            return;
        }

        if (targetPlaceArea.IsPutObjByName("PlantSmall"))
        {
            Clear();
        }
    }

    public override UniTask Clear()
    {
        var ut = base.Clear();

        SingletonMonoBehaviour<GameScene>.Instance.ClearLevel();

        return ut;
    }
}
