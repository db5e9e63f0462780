/*
 * Shows a rotation by splitting mAngle plus mAngleOffset into whole cycles of mAngleRange, applied
 * as the transform's z rotation, and a remainder that picks one of mSprites. The generators in
 * this program write mAngle every frame.
 */
using UnityEngine;

public class RotateSprite : CacheBehaviour
{
    [SerializeField, Me(isGet = true)] SpriteRenderer mSp;
    /// <summary>
    /// 回転の各段階の画像
    /// </summary>
    public Sprite[] mSprites;

    /// <summary>
    /// オフセット角度
    /// </summary>
    public float mAngleOffset;

    /// <summary>
    /// 回転角度（時計回り）
    /// </summary>
    public float mAngle;

    /// <summary>
    /// 画像一巡分の角度
    /// </summary>
    public float mAngleRange = 360;

    /// <summary>
    /// 範囲を超えても回転し続ける
    /// </summary>
    public bool mIsRepeatRotate = true;

    private void Update()
    {
        var total_angle = mAngle + mAngleOffset;
        //範囲を何巡したか
        var root = mIsRepeatRotate ? Mathf.FloorToInt(total_angle / mAngleRange) : 0;
        var really_angle = mAngleRange * root;


        // Only multiples of 90 degrees are applied to the transform; any other value leaves the
        // rotation unchanged and logs an error.
        if(!SoldanexMath.IsNearZero(SoldanexMath.Mod(really_angle, 90)))
        {
            Debug.LogError($"計算した回転角[{really_angle}] が90の倍数ではありません", this);
        }
        else
        {
            transform.localRotation = Quaternion.Euler(0, 0, -really_angle);
        }

        //１枚あたりの角度
        var sprite_length = mSprites.Length;
        var sprite_range = mAngleRange / sprite_length;

        //今示すべき画像の配列番号を取得
        var sprite_itr = mIsRepeatRotate ?
            Mathf.FloorToInt(SoldanexMath.Mod(total_angle, mAngleRange) / sprite_range)
            //画像の配列の外参照を防ぐ
            : Mathf.Clamp(Mathf.FloorToInt(total_angle / sprite_range), 0, sprite_length - 1);


        // Without repeat, angles below or above the range clamp to the first or last sprite.
        mSp.sprite = mSprites[sprite_itr];
    }

    public void Bind(SpriteRenderer sprite_renderer)
    {
        mSp = sprite_renderer;
    }
}
