/*
 * Physics2D overlap tests that ask whether a collider or a box touches the lamp layers, the
 * black-light layers, or a given layer together with the ground layer.
 */
using UnityEngine;

public static class LampUtil
{
    // ライトと、スポットライトのレイヤー
    private const int cLayerMaskLampAll = 8448;
    // 地面のレイヤー
    private const int cLayerMaskGround = 16384;
    // ブラックライトのレイヤー
    private const int cLayerMaskBlackLightAll = 131072;

    static public bool CalcIsInLamp(Collider2D collider)
    {
        //他のステージに切り替わる瞬間に、該当ステージしか見えなくなってしまうのを防ぐ
        if (GameScene.Instance.IsTemporaryAllDark())
            return false;

        // A one-slot buffer is enough, because only whether any hit exists matters.
        var results = new Collider2D[1];
        //ライトと、スポットライトのレイヤーのみ
        var filter = new ContactFilter2D() {useTriggers = true};
        // The filter keeps triggers but limits hits to the lamp layer mask.
        filter.SetLayerMask(cLayerMaskLampAll);
        return (collider.OverlapCollider(filter , results) > 0);
    }

    // Boxの座標と、Boxのサイズを元に、ライトに当たっているかどうかを判定
    static public bool CalcBoxIsInLamp(Vector3 position, Vector3 size)
    {
        var results = new Collider2D[1];
        //ライトと、スポットライトのレイヤーのみ
        return Physics2D.OverlapBoxNonAlloc(position, size, 0.0f, results, cLayerMaskLampAll) > 0;
    }

    //指定レイヤーに当たっているかどうかを判定する 第一引数は配置位置、第二引数はサイズ
    static public bool CalcBoxHitCollision(Vector3 position, Vector3 size, int check_layer)
    {
        var results = new Collider2D[1];

        // Triggers are excluded for this query only. Afterwards the global flag is set to true,
        // not back to whatever it was before.
        Physics2D.queriesHitTriggers = false;
        // check_layer is a layer index, not a mask. It is shifted into a single bit and combined
        // with the ground mask, so ground always counts as a hit; for example, index 9 contributes
        // 512.
        int hit_all_layer = (1 << check_layer) | cLayerMaskGround;
        int hit_count = Physics2D.OverlapBoxNonAlloc(position, size, 0.0f, results, hit_all_layer);
        Physics2D.queriesHitTriggers = true;

        return hit_count > 0;
    }

    // 真っ暗状況に当たっているかどうかを判定　
    static public bool CalcBoxIsInBlackLight(Vector3 position, Vector3 size)
    {
        var results = new Collider2D[1];
        //ブラックライトに当たっているかどうか
        return Physics2D.OverlapBoxNonAlloc(position, size, 0.0f, results, cLayerMaskBlackLightAll) > 0;
    }

}
