/*
 * Holds the serialized stage, chapter, still and Steam references on the Global prefab and is
 * reached through Global.gi(). It maps collectible ids to product level indices, unlocks chapters
 * from play progress, and passes achievement checks to SteamDirector. Global.Awake calls Init once
 * to start the Steam director.
 */
using System;
using Constant;
using JetBrains.Annotations;
using Kuu;
using Steamworks;
using UniRx.Async;
using UnityEngine;

public class GlobalReference : GlobalReferenceBase
{
    public StageInfo[] mStageInfos;
    public ChapterInfo[] mChapterInfos;
    public int mChapterNumTrial;
    public int mChapterNumLongTrial;
    public StageInfo mStaffRollStage;
    public GameObject mGhostClearPrefab;

    public GameObject[] mStillPrefabs;

    /// <summary>
    /// Init only forwards to this director.
    /// </summary>
    [SerializeField][Brother("SteamDirector", true)] SteamDirector mSteamDirector;

    public static GlobalReference gi()
    {
        return Global.gi().GetGlobalReference();
    }

    public void Init()
    {
        mSteamDirector.Init();
    }

    /// <summary>
    /// The first stage in mStageInfos whose collection holds the id decides the level. Its stage
    /// name is looked up in Cons.cProductLevels.
    /// </summary>
    public string CalcLevelNameByCollectGhost(string collect_ghost_id)
    {
        return Cons.cProductLevels[CalcLevelIdxByCollectGhost(collect_ghost_id)];
    }
    public int CalcLevelIdxByCollectGhost(string collect_ghost_id)
    {
        foreach (var stage_info in mStageInfos) {
            if (stage_info.CalcHasGhostWithId(collect_ghost_id)) {
                return Global.GetProductLevelIdx(stage_info.name);
            }
        }
        // An unregistered id falls back to the current level's index, or to 0 when the current
        // level is not a product level.
        Debug.LogWarningFormat(this, $"CollectGhost[{collect_ghost_id}] はどのステージのコレクションにも登録されていません. 現ステージ[{Global.gi().GetLevelName()}]とします.");
        int level_idx = Array.IndexOf(Cons.cProductLevels, Global.gi().GetLevelName());
        if (level_idx < 0) {
            return 0;
        }
        return level_idx;
    }

    public string CalcLevelNameByCollectObj(string collect_obj_id)
    {
        return Cons.cProductLevels[CalcLevelIdxByCollectObj(collect_obj_id)];
    }
    public int CalcLevelIdxByCollectObj(string collect_obj_id)
    {
        foreach (var stage_info in mStageInfos) {
            if (stage_info.CalcHasObjWithId(collect_obj_id)) {
                return Global.GetProductLevelIdx(stage_info.name);
            }
        }
        Debug.LogWarningFormat(this, $"CollectObj[{collect_obj_id}] はどのステージのコレクションにも登録されていません. 現ステージ[{Global.gi().GetLevelName()}]とします.");
        int level_idx = Array.IndexOf(Cons.cProductLevels, Global.gi().GetLevelName());
        if (level_idx < 0) {
            return 0;
        }
        return level_idx;
    }
    /// <summary>
    /// level_idx indexes mStageInfos directly, so it matches a product level index only when the
    /// array follows the same order.
    /// </summary>
    [CanBeNull]public StageInfo GetStageInfo(int level_idx) {
        return mStageInfos[level_idx];
    }

    /// <summary>
    /// Matches prefab names exactly and the first match wins. A match without a CanvasGroup is
    /// still returned after an error is logged.
    /// </summary>
    public GameObject InstantiateStillPrefab(string still_name, Transform parent) {
        foreach (var still_prefab in mStillPrefabs) {
            if (still_prefab.name == still_name) {
                var still = GameObject.Instantiate(still_prefab, parent);
                if (still.GetComponent<CanvasGroup>() == null) {
                    Debug.LogErrorFormat($"スチル[{still_name}]にCanvasGroupがういていません");
                }
                return still;
            }
        }
        Debug.LogError($"スチル[{still_name}]が見つかりません。GlobalReferenceに追加してください");
        // A missing name logs an error and falls back to the first still, so the caller still
        // receives an object.
        return GameObject.Instantiate(mStillPrefabs[0], parent);
    }

    /// <summary>
    /// どのステージ情報オブジェクトに保持されているかを考えずに、ghost_idから
    /// CollectGhostInfoを取得します。
    /// </summary>
    /// <returns></returns>
    public CollectGhostInfo FindCollectGhostInfo(string ghost_id) {
        // Returns the first non-null match across stages in array order, or null after logging an
        // error.
        foreach (var stage_info in mStageInfos) {
            var info = stage_info.TryFindCollectGhostInfo(ghost_id);
            if (info != null) return info;
        }
        Debug.LogErrorFormat($"GhostId[{ghost_id}]はどのステージにも存在しません");
        return null;
    }

    //
    // chapter
    //
    public void TryUnlockNextChapter() {
        // Each pass reaches the next chapter if its condition is met, so one call can unlock
        // several chapters in a row. It stops at the last chapter, at the first unmet condition,
        // or after 100 passes.
        for(int i = 0; i < 100; ++i) {
            int cur_idx = PlaySaveData.gi().GetChapterIdx();
            // A negative index means no chapter has been reached yet, so checking starts at
            // chapter 0.
            int next_idx = (cur_idx < 0) ? 0 : (cur_idx + 1);
            if (next_idx < 0 || next_idx >= mChapterInfos.Length) { // chapterの最後までいっていたらおしまい。
                break;
            }
            var next_chapter = mChapterInfos[next_idx];
            if (PlaySaveData.gi().CalcIsReachChapter(next_chapter)) {
           		PlaySaveData.gi().ReachChapter(next_idx);
            } else {
                break;
            }
        }
        // Runs even when nothing was unlocked, so the stats copy of the chapter index is kept in
        // step.
        StatsSaveData.gi().TrySyncChapterIdx(PlaySaveData.gi().GetChapterIdx());
    }
    /// <summary>
    /// A chapter counts as unlocked when its position in mChapterInfos is at or below
    /// mChapterUnlockIdx. For example, position 2 with an unlock index of 1 is locked.
    /// </summary>
    public bool CalcIsChapterUnlock(ChapterInfo chapter_info) {
        int chapter_idx = Array.IndexOf(mChapterInfos, chapter_info);
        return StatsSaveData.gi().mChapterUnlockIdx >= chapter_idx;
    }

    //
    //  achievement
    //
    public void TryUnlockScenarioAchievement() {
        // The thresholds add up: a clear_max of 2 requests both the chapter1 and chapter2
        // achievements. Each call requests them again.
        int clear_max = StatsSaveData.gi().GetClearLevelMax();
        if (clear_max >= 1) { 
            SteamDirector.gi().TryUnlockAchievement(eAchievement.clear_chapter1);
        }
        if (clear_max >= 2) {
            SteamDirector.gi().TryUnlockAchievement(eAchievement.clear_chapter2);
        }
        if (clear_max >= 3) {
            SteamDirector.gi().TryUnlockAchievement(eAchievement.clear_chapter3);
        }
        if (StatsSaveData.gi().mIsScenarioEndSleep) {
            SteamDirector.gi().TryUnlockAchievement(eAchievement.scenario_end_sleep);
        }
        if (StatsSaveData.gi().mIsScenarioEndGood) {
            SteamDirector.gi().TryUnlockAchievement(eAchievement.scenario_end_good);
        }
    }

    public void TryUnlockCollectAchievement() {
        // Returns false when Steam is not initialized, so the full scan still runs in that case.
        if (SteamDirector.gi().IsUnlockAchievementLocal(eAchievement.all_collect)) {
            return;
        }
        // 全てのオブジェクトを見つけているか確かめる
        bool is_all_collect = true;
        // The scan stops at the first object not yet found. Every object in every stage must be
        // found to unlock the achievement.
        foreach (var stage_info in mStageInfos) {
            foreach (var obj_info in stage_info.mObjInfos) {
                // 見つけていないオブジェクトがあったら全コレくトしてない
                if (!StatsSaveData.gi().IsFindCollectObj(obj_info.name)) {
                    is_all_collect = false;
                    break;
                }
            }
            if (!is_all_collect) {
                break;
            }
        }
        if (is_all_collect) {
            SteamDirector.gi().TryUnlockAchievement(eAchievement.all_collect);
        }
    }

    public void TryUnlockAchievement(eAchievement achievement) {
        SteamDirector.gi().TryUnlockAchievement(achievement);
    }

    public SteamDirector GetSteamDirector() {
        return mSteamDirector;
    }
}
