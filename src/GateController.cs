/*
 * Drives a set of linked gates as one switch. Init copies the serialized components into mGates,
 * skipping null entries with an error, and then opens or closes every gate silently depending on
 * whether mClearedProgress is already done. Activate and Deactivate switch all gates without
 * reaction and keep mIsOpen in step. ActivateAsync either does the same silently or runs a camera
 * demo through the static ActivateAsync, which opens each gate in turn and then returns the camera
 * to where it started. Init must run before Activate, Deactivate or ActivateAsync, because they
 * iterate mGates.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Constant;
using System.Linq;
using UniRx.Async;
using System;

public class GateController : CacheBehaviour, IUseStartDemo, ISwitch
{
    /// <summary>
    /// Filled in the inspector; each entry must implement IGate, and Init skips null entries.
    /// </summary>
    [Restrict(typeof(IGate))] public CacheBehaviour[] mGateCaches;
    List<IGate> mGates;
    /// <summary>
    /// Holds the state the gates were last switched to, as returned by IsActivated.
    /// </summary>
    bool mIsOpen;
    [EnumString(typeof(StageProgress))] public string mClearedProgress;
    public bool mIsKeepFinalTempTarget;
    public bool mIsEnableFocus = true;

    public void Init()
    {
        mGates = new List<IGate>();
        foreach (var gate in mGateCaches)
        {
            if (gate == null)
            {
                Debug.LogErrorFormat(this, $"{gameObject} has null IGate.");
                continue;
            }
            mGates.Add(gate as IGate);
        }
        // Restores state on load: a progress that is already cleared means the gates start open,
        // with no animation or sound.
        if (SingletonMonoBehaviour<GameScene>.Instance.IsDoneProgress(mClearedProgress))
        {
            Activate();
        }
        else
        {
            Deactivate();
        }
    }

    /// <summary>
    /// Plays the opening as a demo. The camera target and stage area are recorded before the loop
    /// so they can be restored afterwards, and each gate is awaited before the next one starts.
    /// </summary>
    public async static UniTask ActivateAsync(IUseStartDemo demo_user, bool is_keep_final_temp_target, params IGate[] gates)
    {
        await SingletonMonoBehaviour<GameScene>.Instance.StartDemo(demo_user);
        ICameraTarget from_target = MainCamera.gi().poser.GetTarget();
        StageArea from_area = SingletonMonoBehaviour<GameScene>.Instance.CurrentStageArea;
        foreach (var gate in gates)
        {
            // These gate types open instantly, and the camera does not visit them.
            if (gate is GhostFriendALiving || gate is GhostFriendABathroom)
            {
                gate.OpenNoReaction();
            }
            else if(gate is RoomLampSwitch)
            {
                // The lamp switch plays its own Open, but the camera is not moved to it.
                await gate.Open();
            }
            else
            {
                Transform gate_trans = (gate as MonoBehaviour).transform;
                // If the gate lies in another stage area, that area is shown first, focused on the
                // gate's position.
                if (!SingletonMonoBehaviour<GameScene>.Instance.IsInCurrentStageArea(gate_trans))
                {
                    await SingletonMonoBehaviour<GameScene>.Instance.ShowStageAreaAsDemo(StageArea.FindInParent(gate_trans), new LitTransTarget(gate_trans).GetFocusPosition());
                }
                MainCamera.gi().poser.StartFollow2d(new LitTransTarget(gate_trans), -1, -1);
                await MainCamera.gi().poser.WaitForStable();
                // Waits 0.5 s after the camera settles and 1.5 s after Open, so each visited gate
                // takes at least 2 s plus the camera travel.
                await SoldanexTime.Wait(0.5f);
                await gate.Open();
                await SoldanexTime.Wait(1.5f);
            }
        }
        await SoldanexTime.Wait(0.5f);
        // Switches back only if visiting a gate changed the area.
        if (SingletonMonoBehaviour<GameScene>.Instance.CurrentStageArea != from_area)
        {
            await SingletonMonoBehaviour<GameScene>.Instance.ShowStageAreaAsDemo(from_area, from_target.GetFocusPosition());
        }
        // When kept, the camera stays on whatever target the loop left it following.
        if (!is_keep_final_temp_target)
        {
            MainCamera.gi().poser.StartFollow2d(from_target);
        }
        await MainCamera.gi().poser.WaitForStable();
        await SingletonMonoBehaviour<GameScene>.Instance.EndDemo(demo_user);
    }
    public async UniTask ActivateAsync()
    {
        // With focus disabled, the gates open silently and at once, and the returned task is
        // already complete.
        if (!mIsEnableFocus)
        {
            Activate();
        }
        else
        {
            await GateController.ActivateAsync(this, mIsKeepFinalTempTarget, mGates.ToArray());
            // Set only after the whole demo finishes, so IsActivated reports false while the demo
            // plays.
            mIsOpen = true;
        }
    }

    /// <summary>
    /// Closing is never animated; this wraps the silent Deactivate in a completed task.
    /// </summary>
    public UniTask DeactivateAsync()
    {
        Deactivate();
        return UniTask.CompletedTask;
    }

    public void Deactivate()
    {
        foreach (var gate in mGates)
        {
            gate.CloseNoReaction();
        }
        mIsOpen = false;
    }

    public void Activate()
    {
        foreach (var gate in mGates)
        {
            gate.OpenNoReaction();
        }
        mIsOpen = true;
    }

    /// <summary>
    /// Editor-only drawing: a yellow sphere of radius 5 at the controller, a link to each non-null
    /// gate, and a label naming the controller with one gate per line.
    /// </summary>
    void OnDrawGizmos()
    {
        const float c_cam_sphere_radius = 5.0f;

        string output = string.Format("Gate:{0}", gameObject.name);

        Gizmos.color = Color.yellow;//枠
        Gizmos.DrawWireSphere(transform.position, c_cam_sphere_radius);
        if (mGateCaches != null)
        {
            foreach (var gate_cache in mGateCaches)
            {
                if (gate_cache != null)
                {
                    GizmosUtil.DrawGateLink(transform, gate_cache);
                    output += string.Format("\n +{0}", gate_cache.gameObject.name);
                }
            }
        }

        SoldanexGizmos.DrawLabel(transform.position, output, 10);
    }

    public bool IsActivated()
    {
        return mIsOpen;
    }

    UnityEngine.Object IUseStartDemo.GetContext()
    {
        return this;
    }
}
