/*
 * Drives the upper and lower cinema bands for demo scenes. Both public methods run one coroutine
 * that shows or hides both bands, then checks each frame until neither band is easing.
 */
using UniRx.Async;
using System;
using System.Collections;
using UnityEngine;

public class LitDemoUiPanel : CacheBehaviour
{
    [SerializeField]
    KuiComponent mCinemaBandUp;
    [SerializeField]
    KuiComponent mCinemaBandDown;

    public async UniTask CloseCinemaband()
    {
        // Closing the bands means showing both band components; opening hides them.
        await this.CinemabandCore(true);
    }

    public async UniTask OpenCinemaband()
    {
        await this.CinemabandCore(false);
    }

    private IEnumerator CinemabandCore(bool is_close)
    {
        if (is_close)
        {
            this.mCinemaBandDown.Show();
            this.mCinemaBandUp.Show();
        }
        else
        {
            this.mCinemaBandDown.Hide();
            this.mCinemaBandUp.Hide();
        }

        while (true)
        {
            if (!this.mCinemaBandUp.IsEasing() && !this.mCinemaBandDown.IsEasing())
            {
                break;
            }

            // Checks once per rendered frame, so completion is seen at the end of the frame in
            // which both easings have stopped.
            yield return new WaitForEndOfFrame();
        }
    }

    public override bool InitCache()
    {
        // Looks up both bands by child name, replacing any inspector assignment.
        this.mCinemaBandUp = this.GetChild<KuiComponent>("CinemaBandUp");
        this.mCinemaBandDown = this.GetChild<KuiComponent>("CinemaBandDown");

        return true;
    }
}
