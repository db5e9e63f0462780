/*
 * Scrolls a credit roll by moving its holder's local Y from the start position to the end position
 * as elapsed time grows. Init resets the time, and each UpdateRoll applies the current fraction
 * before adding the frame delta. IsRollDone reports when the total time has been reached.
 */
using UniRx.Async;
using Soldanex.Core.NovelEngine;
using UnityEngine;
using UnityEngine.UI;

/// <summary> クレジット画面 </summary>
public class StaffCreditPanelOld : KuiPanelControl
{
    /// <summary> スクロールするオブジェクト </summary>
    [SerializeField]
    [Child("RollHolder", mNullable: true)]
    Transform mRollHolder;

    public float mRollStartPos;
    public float mRollEndPos;

    float mTime = 0;

    public void Init()
    {
        this.mTime = 0;
        this.ApplyRoll(0f);
    }

    public void UpdateRoll(float roll_total_time)
    {
        // With a 60-second roll at 30 s elapsed, the rate is 0.5 and the holder sits halfway; past
        // the end, Mathf.Lerp clamps the rate to 1, so the holder stays at the end position.
        var time_nrm = mTime / roll_total_time;

        this.ApplyRoll(time_nrm);

        this.mTime += SoldanexTime.Dt;
    }

    private void ApplyRoll(float rate)
    { 
        var pos_y = Mathf.Lerp(mRollStartPos, mRollEndPos, rate);
        SoldanexTrans.localY(this.mRollHolder, pos_y);
    }

    public bool IsRollDone(float roll_total_time)
    {
        return this.mTime >= roll_total_time;
    }
}
