/*
 * Runs the light-up step: the player mounts a stand, steers a light focus, and twinkle objects
 * turn bright. HouseQte awaits StartPlay, then calls MyUpdate every frame until IsComplete reports
 * that every twinkle is bright, and then awaits EndPlay. MyUpdate plays one progress demo each
 * time the bright count rises, except for the final count. LimitScreenBounds is the clamp the
 * stand applies to the focus.
 */
using System.Linq;
using UniRx.Async;
using UnityEngine;

public class HouseQteTwinkleDirector : CacheBehaviour, IUseStartDemo
{ 
    [SerializeField]
    [IdxChilds("TwinkleObject{0}")]
    private HouseQteTwinkleObject[] mTwinkles;

    [Child("Stand")]
    [SerializeField]
    private HouseQteTwinkleStand mStand;
    
    [Child("Light")]
    [SerializeField]
    private HoldableObject mLight;

    public Vector3 mScreenCenter;
    public Vector3 mScreenSize;

    public SceneDemo[] mProgressDemos;
    private int mProgressIdx;

    public void Init()
    {
        foreach (var twinkle in mTwinkles)
        {
            twinkle.Init();
        }
    }

    /// <summary>
    /// mScreenSize is the full size of the box, not its half-extents. A point already inside the
    /// box is returned unchanged.
    /// </summary>
    public Vector3 LimitScreenBounds(Vector3 position)
    {
        var fixed_bounds = new Bounds(transform.position + mScreenCenter, mScreenSize);
        return fixed_bounds.ClosestPoint(position);
    }

    public async UniTask StartPlay()
    {
        ActionGuideCtrl.gi().TryShowGuide(Player.Instance, eActionTips.LightUp);
        await mStand.GetOn();
    }

    /// <summary>
    /// The stand's GetOff runs inside this demo, and the object the player holds is taken and
    /// hidden before the demo ends.
    /// </summary>
    public async UniTask EndPlay()
    {
        ActionGuideCtrl.gi().HideGuide();
        await GameScene.Instance.StartDemo(this);
        GameScene.Instance.DisablePlayAreaBgmOnDemoEnd();

        await KuuTime.Wait(0.5f);

        await mStand.GetOff();
        Player.Instance.StealHoldObj().gameObject.SetActive(false);

        await GameScene.Instance.EndDemo(this);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        KuuGizmos.DrawLocalBounds(transform, new Bounds(mScreenCenter, mScreenSize));
    }

    public bool IsComplete()
    {
        return mTwinkles.All(x => x.IsBright());
    }

    public void MyUpdate()
    {
        var new_progress_idx = mTwinkles.Count(x => x.IsBright());
        // ProgressTwinkle reads mProgressIdx before its first await, so it sees the old value.
        // Example with 3 twinkles: the count going 0→1 plays mProgressDemos[0], 1→2 plays [1], and
        // reaching 3 plays nothing. A jump from 0 to 2 plays only [0].
        if (new_progress_idx > mProgressIdx && new_progress_idx < mTwinkles.Length)
        {
            ProgressTwinkle().Forget();
            mProgressIdx = new_progress_idx;
        }
    }
    
    private async UniTask ProgressTwinkle()
    {
        await mProgressDemos[mProgressIdx].StartDemo(NovelViewType.Balloon);

        // Hiding bright twinkles does not clear their bright flag, so they still count toward
        // IsComplete.
        foreach (var twinkle in mTwinkles)
        {
            if (twinkle.IsBright())
            {
                twinkle.gameObject.SetActive(false);
            }
        }
    }

    public async UniTask AppearSetQte3()
    {
        foreach (var twinkle in mTwinkles)
        {
            AudioManager.gi().Play2dSe(SeList.DreamAnnounce, 1.0f, 1.0f);
            
            KuuGo.Activate(twinkle);
            await KuuTime.Wait(0.7f);
        }
    }

    public Object GetContext() => this;

    public void HideTwinkleAll()
    {
        foreach (var twinkle in mTwinkles)
        {
            twinkle.gameObject.SetActive(false);
        }
    }
}
