/*
 * Judges three chores when StartClearJudge is run: clothing folded into the washer, every dust
 * area vacuumed, and paper set in the toilet holder. Each chore that is newly done plays its OK
 * demo and is latched in a flag, so it is not judged again, with a "then" demo between successes.
 * When all three flags are set, the ghost clears. Otherwise a "but" demo follows any success, and
 * the first open chore plays one failure demo chosen by how far it got. InitCache gathers the dust
 * areas that the vacuum checks count.
 */
using UnityEngine;
using KuuLibrary;
using KuuStandard;
using UniRx.Async;
using System.Linq;

public class GhostMother : Ghost
{
    public GateController mGateClear;

    public SceneDemo mDemoCheckClear;
    public SceneDemo mDemoCheckThen;
    public SceneDemo mDemoCheckBut;

    bool mIsClearWasher = false;
    public Washer mWasher;
    public SceneDemo mDemoNgClothingAllInWasher;
    public SceneDemo mDemoNgClothingInWasher;
    public SceneDemo mDemoNgClothingNotFold;
    public SceneDemo mDemoOkClothing;

    bool mIsClearVacuum = false;
    public VacuumCleaner mVacuumCleaner;
    public DustArea[] mDustAreas;
    public SceneDemo mDemoNgVacuumNotTake;
    public SceneDemo mDemoNgNoRoomClean;
    public SceneDemo mDemoNgNotCleanRoomRemain;
    public SceneDemo mDemoOkClean;

    bool mIsClearToiletPaper = false;
    public StandPlatformHandle mStandPlatformHandle;
    public ToiletPaperHolder mToiletPaperHolder;
    public SceneDemo mDemoNgStandNotTake;
    public SceneDemo mDemoNgPaperNotSet;
    public SceneDemo mDemoOkPaper;

    // オーバーライド

    public override bool InitCache()
    {
        base.InitCache();

        // Dust areas are gathered from the whole subtree under the parent of the ghost's stage
        // area, so sibling areas count too. The result replaces any array set in the inspector.
        var stage_area = StageArea.FindInParent(transform);

        var dust_areas = new System.Collections.Generic.List<DustArea>();
        KuuTrans.RecursiveProcess(stage_area.transform.parent, (trans) =>
        {
            if (trans.TryGetComponent(out DustArea dust_area))
            {
                dust_areas.Add(dust_area);
            }
        });
        mDustAreas = dust_areas.ToArray();

        return true;
    }

    // Public

    public async UniTask StartClearJudge()
    {
        // Demo mode for this ghost, which the paths below that play a final demo close through
        // EndDemo or EndWithDemo.
        await SingletonMonoBehaviour<GameScene>.Instance.StartDemo(this);

        await mDemoCheckClear.StartDemo(NovelViewType.Balloon);

        // 成立判定
        var is_any_ok = false;
        if (!mIsClearWasher && IsDoneWasher())
        {
            await mDemoOkClothing.StartDemo(NovelViewType.Balloon);
            mIsClearWasher = true;
            is_any_ok = true;
        }
        // Example: with the washer already latched and the vacuum done now, only OK clean plays.
        // With both newly done, OK clothing, then "then", then OK clean play.
        if (!mIsClearVacuum && IsDoneVacuum())
        {
            if (is_any_ok)
            {
                await mDemoCheckThen.StartDemo(NovelViewType.Balloon);
            }

            await mDemoOkClean.StartDemo(NovelViewType.Balloon);
            mIsClearVacuum = true;
            is_any_ok = true;
        }
        if (!mIsClearToiletPaper && IsDoneToiletPaper())
        {
            if (is_any_ok)
            {
                await mDemoCheckThen.StartDemo(NovelViewType.Balloon);
            }

            await mDemoOkPaper.StartDemo(NovelViewType.Balloon);
            mIsClearToiletPaper = true;
            is_any_ok = true;
        }

        // クリア済みの場合はそのままクリア
        if (mIsClearWasher && mIsClearVacuum && mIsClearToiletPaper)
        {
            await Clear();

            await SingletonMonoBehaviour<GameScene>.Instance.EndDemo(this);
            return;
        }

        // Reached only while some chore is still open, and a success in this run is followed by
        // the "but" demo.
        if (is_any_ok)
        {
            await mDemoCheckBut.StartDemo(NovelViewType.Balloon);
        }

        // 不成立依頼の確認
        if (!mIsClearWasher)
        {
            // 洗濯をしていない場合
            if (mWasher.IsAllClothingIn())
            {
                // Washer failures go from most to least progress: all clothing in but not all
                // folded, some clothing in, then none in.
                await EndWithDemo(mDemoNgClothingAllInWasher);
                return;
            }
            if (mWasher.IsContainClothing())
            {
                await EndWithDemo(mDemoNgClothingInWasher);
                return;
            }
            if (!IsDoneWasher())
            {
                await EndWithDemo(mDemoNgClothingNotFold);
                return;
            }

            Debug.LogErrorFormat(this, "Unreachable Washer");
        }
        if (!mIsClearVacuum)
        {
            // 掃除機をしていない場合
            if (!mVacuumCleaner.IsAlreadyHold())
            {
                await EndWithDemo(mDemoNgVacuumNotTake);
                return;
            }
            // No cleaned area plays the "no room clean" demo, and some but not all cleaned plays
            // the "room remain" demo.
            if (mDustAreas.Count(x => x.IsAreaCleaned()) == 0)
            {
                await EndWithDemo(mDemoNgNoRoomClean);
                return;
            }
            if (!IsDoneVacuum())
            {
                await EndWithDemo(mDemoNgNotCleanRoomRemain);
                return;
            }

            Debug.LogErrorFormat(this, "Unreachable Clean");
        }
        if (!mIsClearToiletPaper)
        {
            // トイレットペーパーをセットしていない場合
            if (!mStandPlatformHandle.IsAlreadyHold())
            {
                await EndWithDemo(mDemoNgStandNotTake);
                return;
            }
            if (!IsDoneToiletPaper())
            {
                await EndWithDemo(mDemoNgPaperNotSet);
                return;
            }

            Debug.LogErrorFormat(this, "Unreachable Paper");
        }
    }

    bool IsDoneWasher()
    {
        return mWasher.IsAllClothingsFoldAndPutIn();
    }

    bool IsDoneVacuum()
    {
        // Count >= Length is true for an empty array, so a stage with no dust areas counts as
        // vacuumed.
        return mDustAreas.Count(x => x.IsAreaCleaned()) >= mDustAreas.Length;
    }

    bool IsDoneToiletPaper()
    {
        return !mToiletPaperHolder.IsPaperEmpty();
    }

    public async UniTask EndWithDemo(SceneDemo scene_demo)
    {
        // Plays the failure demo, ends demo mode, then replays mInitialAnim.
        await scene_demo.StartDemo(NovelViewType.Balloon);
        await SingletonMonoBehaviour<GameScene>.Instance.EndDemo(this);

        mAnim.Play(mInitialAnim);
    }
}
