/*
 * Scrolls the credits by mapping a progress rate onto the roll holder's local Y between
 * mRollStartPos and mRollEndPos. Init must run first. With is_sleep_end set, it collects the
 * CreditObject and CreditGhost components under this transform, and each ApplyRoll then lets them
 * try their sleep fade.
 */
using System.Collections.Generic;
using General;
using UnityEngine;

public class CreditRollCtrl : CacheBehaviour
{
    [SerializeField, Child("RollHolder", true)]
    Transform mRollHolder;
    public float mRollStartPos;
    public float mRollEndPos;

    float mLocalPos;
    bool mIsSleepEnd;
    List<CreditObject> mCreditObjects = new List<CreditObject>();
    List<CreditGhost>  mCreditGhosts = new List<CreditGhost>();
    
    public void Init(bool is_sleep_end)
    {
        mIsSleepEnd = is_sleep_end;
        // The lists are still empty at this point, so this first placement attempts no fade.
        ApplyRoll(0);

        // 眠り復帰スペシャルだったらENDオブジェクトの起きあがりを見れるようにする
        if (mIsSleepEnd)
        {
            KuuTrans.RecursiveProcess(transform, (trans)=>
            {
                if (trans.TryGetComponent(out CreditObject credit_object))
                {
                    mCreditObjects.Add(credit_object);
                }

                if (trans.TryGetComponent(out CreditGhost credit_ghost))
                {
                    mCreditGhosts.Add(credit_ghost);
                }
            }, true);
        }
    }

    public void ApplyRoll(float rate)
    {
        // Rateを割合としてY座標に適用する
        var y = Mathf.Lerp(mRollStartPos, mRollEndPos, rate);
        mRollHolder.localY(y);

        if (mIsSleepEnd)
        {
            foreach (var creditObject in mCreditObjects)
            {
                // This runs on every roll step, passing this transform as the reference.
                creditObject.TryStartSleepFade(transform);
            }

            foreach (var creditGhost in mCreditGhosts)
            {
                creditGhost.TryStartSleepFade(transform);
            }
        }
    }

    
}
