/*
 * Holdable light whose lamp child is switched on only while it is held; hold and release also swap
 * between the held and ground sprites, after the base class has done its own handling.
 */
using UnityEngine;

public class BlackLight : HoldableObject
{
    public Sprite mSpriteGround;
    public Sprite mSpriteHold;

    public GameObject mBlackLamp;

    protected override void Awake()
    {
        base.Awake();
        mBlackLamp.SetActive(false);
    }

    public override void OnHold(Transform parent)
    {
        base.OnHold(parent);
        mBlackLamp.SetActive(true);
        mRenderer.sprite = mSpriteHold;
    }

    public override void OnUnHold(Transform parent, Vector3 position, int layer, bool toFloor)
    {
        base.OnUnHold(parent, position, layer, toFloor);
        mBlackLamp.SetActive(false);
        mRenderer.sprite = mSpriteGround;
    }
}
