/*
 * Cover that blocks everything on one side of it. InitCache collects, from its parent's hierarchy,
 * the colliders and lamps that lie beyond its x position on the side its scale faces. Closing
 * disables those colliders, hides those lamps, shows the cover at full alpha and invalidates that
 * side's camera bounds. Opening enables them again, fades the cover out over three seconds, then
 * deactivates this object and validates the bounds again. The inactive state is what IsOpen
 * reports. While the game is playable, touching the cover's collision makes the player speak a
 * monologue line.
 */
using Constant;
using UniRx.Async;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Moyamoya : GateBase
{
    public Collider2D[] mCoveredColliders;
    public Lamp[] mCoveredLamps;
    [SerializeField] SpriteRenderer[] mCoverSprites;
    [SerializeField] Collider2D mSelfCollider;

    /// <summary>
    /// The covered lists are rebuilt only when there is a parent; without one they keep their
    /// serialized values.
    /// </summary>
    public override bool InitCache()
    {
        base.InitCache();
        mSelfCollider = SoldanexComp.GetChild<Collider2D>(this, "Collision");
        // A positive local x scale means the cover blocks the right side; zero counts as left
        // here.
        bool is_right = transform.localScale.x > 0;
        Transform parent = transform.parent;
        if (parent != null)
        {
            List<Collider2D> cols = new List<Collider2D>();
            List<Lamp> lamps = new List<Lamp>();
            SoldanexTrans.RecursiveProcess(parent, delegate (Transform trans)
            {
                //コライダーチェック
                Collider2D col = trans.GetComponent<Collider2D>();
                if (col != null && col != mSelfCollider)
                {
                    // Right-facing covers take colliders lying wholly right of the pivot;
                    // left-facing covers take those ending at or left of it. With the pivot at x
                    // 5, a collider spanning 4..8 is taken by neither side.
                    if ((is_right && col.bounds.min.x > transform.position.x) ||
                    (!is_right && col.bounds.max.x <= transform.position.x))
                    {
                        cols.Add(col);
                    }
                }
                //ランプチェック
                Lamp lamp = trans.GetComponent<Lamp>();
                if (lamp != null)
                {
                    // Lamps are tested by position only, with the same strict or inclusive split
                    // as the colliders.
                    if ((is_right && lamp.transform.position.x > transform.position.x) ||
                    (!is_right && lamp.transform.position.x <= transform.position.x))
                    {
                        lamps.Add(lamp);
                    }
                }
            });
            mCoveredColliders = cols.ToArray();
            mCoveredLamps = lamps.ToArray();
        }

        // Only the child named MoyamoyaFill is faded; any serialized sprites are replaced.
        mCoverSprites = new SpriteRenderer[1];
        mCoverSprites[0] = SoldanexComp.GetChild<SpriteRenderer>(this, "MoyamoyaFill");
        return true;
    }
    void Awake()
    {
        // Starts closed whenever it awakes.
        CloseNoReaction();
    }
    public override UniTask Close()
    {
        CloseNoReaction();
        // Closing has no animation, so a completed task is returned.
        return new UniTask();
    }
    public override void CloseNoReaction()
    {
        // The object is activated first because its active state itself is the open flag read by
        // IsOpen. The cover is shown again at full alpha after an Open has faded it out.
        gameObject.SetActive(true);
        foreach (var sprite in mCoverSprites)
        {
            Color color = sprite.color;
            color.a = 1f;
            sprite.color = color;
        }
        foreach (var col in mCoveredColliders)
        {
            col.enabled = false;
        }
        foreach (var lamp in mCoveredLamps)
        {
            lamp.gameObject.SetActive(false);
        }
        // Only the camera bounds channel on the covered side is invalidated.
        if (IsDirRight())
        {
            StageArea.FindInParent(this).InvalidateRightCameraBounds(eValidCameraBoundsChannel.Moyamoya);
        }
        else
        {
            StageArea.FindInParent(this).InvalidateLeftBounds(eValidCameraBoundsChannel.Moyamoya);
        }
    }
    public override bool IsOpen()
    {
        return !gameObject.activeSelf;
    }
    public async override UniTask Open()
    {
        AudioManager.gi().Play2dSe(SeList.Se_1_42_4, 1.0f, 1.0f);
        // Colliders and lamps are enabled before the fade, so the revealed area works while the
        // cover dissolves.
        foreach (var col in mCoveredColliders)
        {
            col.enabled = true;
        }
        foreach (var lamp in mCoveredLamps)
        {
            lamp.gameObject.SetActive(true);
        }

        const float c_screen_up_time = 3.0f;
        await Task.ForNrm(c_screen_up_time, delegate (float rate)
        {
            Color color;
            foreach(var sprite  in mCoverSprites)
            {
                color = sprite.color;
                // Alpha is 1 - rate at each step, so a rate of 0.25 gives 0.75 and a rate of 1
                // clears the cover fully.
                color.a = 1f - rate;
                sprite.color = color;
            }
        });
        // Deactivating this object completes the open. The collider and lamp loops there repeat
        // what was already done above.
        OpenNoReaction();
    }

    public override void OpenNoReaction()
    {
        gameObject.SetActive(false);
        foreach (var col in mCoveredColliders)
        {
            col.enabled = true;
        }
        foreach (var lamp in mCoveredLamps)
        {
            lamp.gameObject.SetActive(true);
        }
        if (IsDirRight())
        {
            StageArea.FindInParent(this).ValidateRightCameraBounds(eValidCameraBoundsChannel.Moyamoya);
        }
        else
        {
            StageArea.FindInParent(this).ValidateLeftBounds(eValidCameraBoundsChannel.Moyamoya);
        }
    }
    bool IsDirRight()
    {
        // World scale is used here, so a mirrored parent flips the side; zero counts as right.
        return transform.lossyScale.x >= 0;
    }

    void Update()
    {
        // Update runs only while the object is active, which means only while the cover is closed.
        if (SingletonMonoBehaviour<GameScene>.Instance.IsPlayable())
        {
            if (mSelfCollider.IsTouching(Player.Instance.GetMyCollider()))
            {
                SingletonMonoBehaviour<GameScene>.Instance.Monologue.PlayTextByKeyIfIdle("Monologue/Common", "CantProceedMoyamoya");
            }
        }
    }
}
