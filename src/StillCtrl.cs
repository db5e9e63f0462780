/*
 * Shows a full-screen still image in stages. A panel RawImage fades in, then the still's
 * CanvasGroup fades in; hiding runs the same steps in reverse and then deactivates the objects.
 * ChangeStillImage cross-fades: the current still moves under the base CanvasGroup and fades out
 * while a new one fades in. mIsVisible records whether Show or ShowNow has finished and Hide has
 * not.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

public class StillCtrl : CacheBehaviour
{
    [SerializeField, Child("Image", true)]
    private CanvasGroup mImage;

    [SerializeField, Child("ImageBase", true)]
    private CanvasGroup mImageBase;

    /// <summary>
    /// The current still, instantiated under mImage.
    /// </summary>
    private GameObject mImageGo;
    /// <summary>
    /// The previous still, kept under mImageBase only while a cross-fade needs it.
    /// </summary>
    private GameObject mImageBaseGo;

    [SerializeField, Brother("StillRawImage", true)]
    private RawImage mRawImage;

    /// <summary>
    /// Set only after Show's fades finish or by ShowNow, and cleared only at the end of Hide.
    /// </summary>
    private bool mIsVisible = false;

    /// <summary>
    /// With these values, Show and Hide each take 0.7 + 0.2 + 0.7 = 1.6 seconds.
    /// </summary>
    private const float cTimeShowPanel = 0.7f;
    private const float cTimeShowDelay = 0.2f;
    private const float cTimeShowStill = 0.7f;
    private const float cTimeChangeStill = 0.7f;
    private const float cTimeHideStill = 0.7f;
    private const float cTimeHideDelay = 0.2f;
    private const float cTimeHidePanel = 0.7f;

    /// <summary>
    /// 表示するスチル画像をセットする
    /// </summary>
    /// <param name="still_name"></param>
    public void SetStillImage(string still_name)
    {
        //破棄する
        if (mImageGo)
        {
            // Unity's Destroy is deferred to the end of the frame, so the old still may still be
            // drawn during this frame.
            Destroy(mImageGo);
        }
        //追加し親を設定する
        mImageGo = GlobalReference.gi().InstantiateStillPrefab(still_name, mImage.transform);
    }

    /// <summary>
    /// スチルを表示する
    /// </summary>
    public async UniTask Show()
    {
        // Show does nothing if the still is already visible.
        if (!mIsVisible)
        {
            // Both groups start transparent, so activating the object causes no flash of the old
            // image.
            mImageBase.alpha = 0;
            mImage.alpha = 0;
            gameObject.SetActive(true);
            mRawImage.gameObject.SetActive(true);
            //パネルをフェードインする
            await Task.ForNrm(cTimeShowPanel, (t) =>
            {
                // Only the panel's alpha is tweened; its RGB is kept.
                mRawImage.color = KuuColor.ColorWithAlpha(mRawImage.color, t);
            });

            await KuuTime.Wait(cTimeShowDelay);
            //スチルをフェードインする
            await Task.ForNrm(cTimeShowStill, (t) => { mImage.alpha = t; });
            // The flag becomes true only after both fades have finished.
            mIsVisible = true;
        }
    }

    /// <summary>
    /// 表示状態を取得する
    /// </summary>
    public bool IsVisible()
    {
        return mIsVisible;
    }

    /// <summary>
    /// スチルを即表示する
    /// </summary>
    public void ShowNow()
    {
        gameObject.SetActive(true);
        mRawImage.gameObject.SetActive(true);
        // ShowNow jumps to the same end state that Show reaches, with no tween.
        mImage.alpha = 1;
        mImageBase.alpha = 0;
        mRawImage.color = KuuColor.ColorWithAlpha(mRawImage.color, 1);
        mIsVisible = true;
    }

    /// <summary>
    /// スチルを変更する
    /// </summary>
    /// <param name="still_name">切り替えるスチルの名前</param>
    public async UniTask ChangeStillImage(string still_name)
    {
        if (mImageGo != null)
        {
            // The current still moves under the base group with its local transform reset, so it
            // stays in place while it fades out.
            mImageGo.transform.SetParent(mImageBase.transform, false);
            KuuTrans.LocalAllIdentity(mImageGo.transform);
            if (mImageBaseGo != null)
            {
                // A still left from an earlier change is destroyed before the base slot is reused.
                Destroy(mImageBaseGo);
            }

            mImageBaseGo = mImageGo;
            mImageGo = null;
        }



        //追加し親を設定する
        mImageGo = GlobalReference.gi().InstantiateStillPrefab(still_name, mImage.transform);

        // The base starts fully opaque and fades to 0 while the new still rises to 1. When no
        // still was shown before, the new one simply fades in.
        mImageBase.alpha = 1;
        await Task.ForNrm(cTimeChangeStill, (t) =>
        {
            mImage.alpha = t;
            mImageBase.alpha = 1 - t;
        });
        // The base alpha is forced to exactly 0 after the tween, whatever the last t was.
        mImageBase.alpha = 0;
    }

    /// <summary>
    /// スチルを消す
    /// </summary>
    public async UniTask Hide()
    {
        if (!mIsVisible)
        {
            // A call while not visible logs an error and then does nothing.
            Debug.LogError("スチルが出てないのにHideが呼ばれました");
        }
        // 表示している場合のみ実行
        if (mIsVisible)
        {
            // The alphas are reset to the fully shown state before fading out.
            mImageBase.alpha = 0;
            mImage.alpha = 1;
            await Task.ForNrm(cTimeHideStill, (t) => { mImage.alpha = 1 - t; });
            await KuuTime.Wait(cTimeHideDelay);
            await Task.ForNrm(cTimeHidePanel, (t) =>
            {
                mRawImage.color = KuuColor.ColorWithAlpha(mRawImage.color, 1 - t);
            });
            // The objects are deactivated only after both fades, and the flag is cleared last.
            gameObject.SetActive(false);
            mRawImage.gameObject.SetActive(false);
            mIsVisible = false;
        }
    }
}
