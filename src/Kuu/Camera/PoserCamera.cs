// Camera rig: eases toward a 2D target (or a fixed look point), kept inside position bounds, plus quakes.
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class PoserCamera : CacheBehaviour
{
    /// <summary>
    /// Wraps a fixed point so that StartLookAt can reuse the follow path.
    /// </summary>
    class PosTarget : ICameraTarget
    {
        public Vector3 mPos;
        public Vector3 GetFocusPosition() => mPos;
    }

    /// <summary>
    /// Within this distance, easing jumps straight to the goal and IsStable reports the camera as
    /// settled.
    /// </summary>
    const float cSnapDis = 0.5f;

    ICameraTarget mTarget, mMainTarget;
    float mDistance = 10f;
    /// <summary>
    /// mMinSpeed is a floor and mEaseSpeed a cap, both in units per second. The default of MaxValue
    /// means no cap.
    /// </summary>
    float mLerpTime = 0.5f, mMinSpeed, mEaseSpeed = float.MaxValue;
    /// <summary>
    /// mPos is the position without shake. Quakes change only the transform, never mPos.
    /// </summary>
    Vector3 mAimMargin, mAim, mPos, mMoveFrom;
    Bounds mBounds;
    bool mHasBounds, mIsInit, mNeedSnap;
    /// <summary>
    /// A negative mMoveTime selects easing. Zero or above selects a timed move.
    /// </summary>
    float mMoveTime = -1f, mMoveElapsed;
    PoserUpdateType mUpdateType;
    readonly List<ICameraQuake> mQuakes = new List<ICameraQuake>();

    public void SetCameraLerpTime(float time, float min_speed) { mLerpTime = time; mMinSpeed = min_speed; }
    public void SetCameraEaseSpeed(float speed) => mEaseSpeed = speed;
    public void SetAimMargin(Vector3 margin) => mAimMargin = margin;
    public void SetUpdateType(PoserUpdateType type) => mUpdateType = type;
    public void SetPosBounds(Bounds bounds) { mBounds = bounds; mHasBounds = true; }

    public ICameraTarget GetTarget() => mTarget;
    public bool IsCurrentTarget(ICameraTarget target) => mTarget == target;

    // The main target; the first step after this snaps to it.
    public void InitFollow2d(ICameraTarget target, float distance)
    {
        mMainTarget = target;
        StartFollow2d(target, distance);
        mNeedSnap = true;
    }

    // distance < 0 keeps the current one; move_time >= 0 moves there in that time, else eases.
    public void StartFollow2d(ICameraTarget target, float distance = -1, float move_time = -1)
    {
        InitIfNot();
        mTarget = target;
        if (distance >= 0f) mDistance = distance;
        // Resetting mAim to the focus centres the dead zone on the new target.
        if (target != null) mAim = target.GetFocusPosition();
        mMoveTime = move_time;
        mMoveElapsed = 0f;
        mMoveFrom = mPos;
    }

    public void StartLookAt(Vector3 pos) => StartFollow2d(new PosTarget { mPos = pos });

    public void StartLookAtHere()
    {
        InitIfNot();
        // The look point is mDistance ahead in z, so the goal (before bounds clamping) equals the
        // current position and the camera stays where it is.
        StartLookAt(new Vector3(mPos.x, mPos.y, mPos.z + mDistance));
    }

    /// <summary>
    /// Passing no distance keeps the current one.
    /// </summary>
    public void ClearTempCamera() => StartFollow2d(mMainTarget);

    public void SkipLerp()
    {
        InitIfNot();
        if (mTarget == null) return;
        mAim = CalcAim();
        mPos = CalcGoal(mAim);
        mMoveTime = -1f;
        mNeedSnap = false;
        transform.position = mPos;
    }

    bool IsStable() => mTarget == null || (!mNeedSnap && mMoveTime < 0f && (CalcGoal(CalcAim()) - mPos).sqrMagnitude <= cSnapDis * cSnapDis);

    public UniTask WaitForStable() => UniTask.WaitUntil(IsStable);

    public void TryStartQuake(ICameraQuake quake)
    {
        // The Contains check keeps a quake from being stepped twice in one frame.
        if (!mQuakes.Contains(quake)) mQuakes.Add(quake);
    }
    public void TryStopQuake(ICameraQuake quake) => mQuakes.Remove(quake);

    public void MyUpdate()
    {
        InitIfNot();
        if (mTarget == null) return;
        float dt = KuuTime.Dt;
        mAim = CalcAim();
        var goal = CalcGoal(mAim);
        if (mNeedSnap)
        {
            mPos = goal;
            mNeedSnap = false;
            mMoveTime = -1f;
        }
        else if (mMoveTime >= 0f)
        {
            mMoveElapsed += dt;
            // A move time of 0 completes at once (r = 1), which avoids dividing by zero.
            float r = mMoveTime <= 0f ? 1f : Mathf.Clamp01(mMoveElapsed / mMoveTime);
            mPos = Vector3.Lerp(mMoveFrom, goal, KuuMath.CalcIpLerp(0f, 1f, r, eIpType.EaseInOut));
            if (r >= 1f) mMoveTime = -1f;
        }
        else
        {
            var diff = goal - mPos;
            float dis = diff.magnitude;
            // The step covers dt/mLerpTime of the remaining distance, at least mMinSpeed·dt. For
            // example, dis 4, dt 0.1 and mLerpTime 0.5 give 0.8, against a floor of 0.2 when
            // mMinSpeed is 2.
            float step = Mathf.Max(dis * Mathf.Min(1f, mLerpTime > 0f ? dt / mLerpTime : 1f), mMinSpeed * dt);
            step = Mathf.Min(step, mEaseSpeed * dt);
            // The camera snaps when the step would leave no more than cSnapDis. Otherwise it moves
            // step units along diff.
            mPos = (dis <= step || dis - step <= cSnapDis) ? goal : mPos + diff * (step / dis);
        }

        var pos = mPos;
        // Iterating backwards lets RemoveAt drop quakes that have ended without skipping the next
        // one.
        for (int i = mQuakes.Count - 1; i >= 0; i--)
        {
            if (mQuakes[i].CtrlQuake(ref pos)) mQuakes.RemoveAt(i);
        }
        transform.position = pos;
    }

    void InitIfNot()
    {
        if (mIsInit) return;
        mIsInit = true;
        // The first call adopts the transform's position. After that the transform only receives
        // values and is never read back.
        mPos = transform.position;
    }

    // The aim follows the target only past the margin (a dead zone).
    Vector3 CalcAim()
    {
        var focus = mTarget.GetFocusPosition();
        // Only x and y have a dead zone. The z component follows the focus directly.
        return new Vector3(Follow(mAim.x, focus.x, mAimMargin.x), Follow(mAim.y, focus.y, mAimMargin.y), focus.z);
    }

    static float Follow(float aim, float focus, float margin)
    {
        // The aim moves just enough to keep the focus inside the margin. With aim 0 and margin 1,
        // a focus of 3 gives 2 and a focus of 0.5 gives 0.
        if (focus > aim + margin) return focus - margin;
        if (focus < aim - margin) return focus + margin;
        return aim;
    }

    // The bounds are of the camera position itself (StageArea already leaves the half view out).
    Vector3 CalcGoal(Vector3 aim)
    {
        // The camera sits mDistance behind the aim along negative z, then each axis is clamped to
        // the bounds.
        var goal = new Vector3(aim.x, aim.y, aim.z - mDistance);
        if (mHasBounds)
        {
            var min = mBounds.min;
            var max = mBounds.max;
            goal.x = Mathf.Clamp(goal.x, min.x, max.x);
            goal.y = Mathf.Clamp(goal.y, min.y, max.y);
            goal.z = Mathf.Clamp(goal.z, min.z, max.z);
        }
        return goal;
    }
}
