/*
 * Shifts the object's x each frame to fake parallax against the main camera's x, scaled by the
 * object's depth relative to the camera. StartPerse or StartPerseKeepPos fixes the depth ratio and
 * the base x once, so after a change in z one of them must run again.
 */
using UnityEngine;


public class MovePerspective : MonoBehaviour
{
    private float mOriginalPositionX;
    private float mDisRate;
    private bool mIsInited;

    const float vPos = 0.21f;  // Xの視差座はpos.x *　zの比率 * 定数](1より小の値だというだけ)
    const float cBaseZ = 0;  // zの視差座標はpos.z - basZ;

    void Awake()
    {
        InitIfNot();
    }
    public void InitIfNot()
    {
        if (!mIsInited) StartPerse();
    }
    private void RefleshDisRate() // レンズ視点（カメラ視点）からこのオブジェクトまでの距離。
    {
        var heigh = -Camera.main.transform.position.z;
        var dis = -(transform.position.z + cBaseZ);
        // With the camera at z -10 and the object at z 5, dis is -5 and heigh is 10, so the rate
        // is -0.5.
        mDisRate = dis / heigh;
    }

    void Update()
    {
        CtrlPerse();
    }
    public Vector3 GetOriginalPosition()
    {  return new Vector3(mOriginalPositionX, transform.position.y, transform.position.z); }

    public void StartPerse()
    {
        RefleshDisRate();
        mOriginalPositionX = transform.position.x;
        mIsInited = true;
        enabled = true;
    }
    public void StartPerseKeepPos() // ビュー平面座標上の位置は変えず、視差座標上の位置だけ変えたい
    {
        RefleshDisRate();
        mOriginalPositionX = CalcPositionInverse(transform.position.x);
        mIsInited = true;
        enabled = true;
    }
    public void StopPerse()
    {
        enabled = false;
    }
    /// <summary>
    /// With base x 10, camera x 0 and rate -0.5, the result is 10 + 10 * -0.5 * 0.21 = 8.95.
    /// </summary>
    float CalcPosition()
    {
        // 視差座標 左方向遠視のx位置 ＝ 視差の中心x位置　＋　
        //　　（視差中心x位置　－　ビュー平面視線よりx位置）＊　
        // 　　　（　距離割合　－　その距離間での視差の割合  ）
        return mOriginalPositionX + (mOriginalPositionX - Camera.main.transform.position.x) * mDisRate * vPos;
    }
    /// <summary>
    /// Solves CalcPosition for the base x, so StartPerseKeepPos leaves the current on-screen x
    /// unchanged for the current camera.
    /// </summary>
    float CalcPositionInverse(float target_position_x) // 視差対位置を、実質的ビュー平面のx位置に変換する
    {
        // カメラ視差座標位置          ± 視差位置　　　＝　カメラビュー座標位置
        // var targetPos = ret   +　   (ret - camPos.x) * mDisRate * vPos;  より計算

        return (target_position_x + Camera.main.transform.position.x * mDisRate * vPos) / (1 + mDisRate * vPos);
    }
    void CtrlPerse()
    {
        var newPosX = CalcPosition();

        if (transform.position.x != newPosX)
        {
            transform.position = new Vector3(newPosX, transform.position.y, transform.position.z);
        }
    }

}
