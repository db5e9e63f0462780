/*
 * Holdable garment carrying a category parsed once in Awake and a one-way folded state; hold and
 * release switch sprites, and it is never valid to collect.
 */
using UnityEngine;

public class Clothing : HoldableObject
{
    public Sprite mSpriteNormal;
    public Sprite mSpriteFold;
    public Sprite mSpriteGround;

    [EnumString(typeof(eClothCategory))]
    public string mClothCategory;

    private eClothCategory mCategoryEnum;
    private bool mIsFoldAndPutIn = false;

    protected override void Awake()
    {
        base.Awake();
        // Parsed only here, so changing mClothCategory at runtime does not change what GetCategory
        // returns.
        mCategoryEnum = KuuEnum.Parse<eClothCategory>(mClothCategory, eClothCategory.Any);
    }

    public eClothCategory GetCategory()
    {
        return mCategoryEnum;
    }

    public void FoldAndPutIn()
    {
        // Hold and release later replace this folded sprite, while mIsFoldAndPutIn stays true.
        mRenderer.sprite = mSpriteFold;
        mIsFoldAndPutIn = true;
    }

    public bool IsFoldAndPutIn()
    {
        return mIsFoldAndPutIn;
    }

    public override bool IsValidCollect()
    {
        return false;
    }

    public override void OnHold(Transform parent)
    {
        base.OnHold(parent);
        mRenderer.sprite = mSpriteNormal;
    }

    public override void OnUnHold(Transform parent, Vector3 position, int layer, bool toFloor)
    {
        base.OnUnHold(parent, position, layer, toFloor);
        mRenderer.sprite = mSpriteGround;
    }
}
