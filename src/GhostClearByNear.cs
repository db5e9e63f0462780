/*
 * A ghost that clears itself as soon as it can act and the player comes near. It plays no clear
 * sound, and the inspector decides whether the clear effect runs.
 */
using KuuLibrary;
using UnityEngine;

public class GhostClearByNear : Ghost
{
    [SerializeField]
    private bool mNeedClearEffect = true;

    protected override SeList ClearSe => SeList._none;

    protected override bool NeedClearEffect()
    {
        return mNeedClearEffect;
    }

    protected override void Update()
    {
        base.Update();

        if (!IsCanAction())
        {
            return;
        }
        
        if (GhostUtil.CalcIsPlayerNear(this))
        {
            Clear();
        }
    }
}
