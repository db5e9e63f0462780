/*
 * Acts as a gate shown as a pedestrian signal. Open hides the Collision child and lights the go
 * signal, closed does the reverse, and IsOpen reads back only the collision object's state. Open
 * plays a sound and then calls the silent OpenNoReaction, while Close plays none.
 */
using UnityEngine;

using UniRx.Async;



public class PedestrianTrafficSignal : GateBase
{
    #region Variable

    [SerializeField] private SpriteRenderer mSignalGo;
    [SerializeField] private SpriteRenderer mSignalStop;
    [SerializeField] private Transform mSignalGoVolumeLight;
    [SerializeField] private Transform mSignalStopVolumeLight;
    [SerializeField] private Transform mCollision;
    /// <summary>
    /// mSignalOn and mSignalOff are the lit and unlit sprite tints, and each state lights exactly
    /// one of the two signals.
    /// </summary>
    public Color mSignalOn;
    public Color mSignalOff;

    #endregion
    #region MethodUneccesary
    /// <summary>
    /// Finds the children by name, looking up each VolumeLight under its own signal sprite, and
    /// sets the closed look without touching the collision object.
    /// </summary>
    public override bool InitCache()
    {
        mCollision = KuuComp.GetChild<Transform>(this, "Collision");
        mSignalStop = KuuComp.GetChild<SpriteRenderer>(this, "PedestrianTrafficSignal_stop");
        mSignalGo = KuuComp.GetChild<SpriteRenderer>(this, "PedestrianTrafficSignal_go");
        mSignalGoVolumeLight = KuuComp.GetChild<Transform>(mSignalGo, "VolumeLight");
        mSignalStopVolumeLight = KuuComp.GetChild<Transform>(mSignalStop, "VolumeLight");
        mSignalGo.color = mSignalOff;
        mSignalStop.color = mSignalOn;
        mSignalGoVolumeLight.gameObject.SetActive(false);
        mSignalStopVolumeLight.gameObject.SetActive(true);
        return true;
    }
    #endregion
    #region Function

    public override async UniTask Close()
    {
        CloseNoReaction();
    }

    public override void CloseNoReaction()
    {
        mCollision.gameObject.SetActive(true);
        mSignalGo.color = mSignalOff;
        mSignalStop.color = mSignalOn;
        mSignalGoVolumeLight.gameObject.SetActive(false);
        mSignalStopVolumeLight.gameObject.SetActive(true);
    }

    public override bool IsOpen()
    {
        // Uses activeInHierarchy, so the result also follows the active state of the collision
        // object's parents.
        return !mCollision.gameObject.activeInHierarchy;
    }

    public override async UniTask Open()
    {
        AudioManager.gi().Play2dSe(SeList.signal,1f,1f);
        OpenNoReaction();
    }

    public override void OpenNoReaction()
    {
        mCollision.gameObject.SetActive(false);
        mSignalGo.color = mSignalOn;
        mSignalStop.color = mSignalOff;
        mSignalGoVolumeLight.gameObject.SetActive(true);
        mSignalStopVolumeLight.gameObject.SetActive(false);
    }

    #endregion
}
