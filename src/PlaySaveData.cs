/*
 * Player progress kept in the save: the highest cleared level, the reached chapter, a set of done
 * progress flags, per-ghost collection progress, a restart coordinate and a collection toggle.
 * Level and chapter only move upward through Max, so replaying earlier content never lowers them.
 * CloneTo and CloneFrom turn the set and dictionary into arrays and back, so a PlaySaveDataInfo
 * asset can snapshot or restore the whole state. SaveData owns the live instance that gi returns.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class RecordArea
{
    /// <summary>
    /// Times of one visit to an area; StatsSaveData.PushRecordArea adds exit minus enter to that
    /// area's total.
    /// </summary>
    public double mEnterTime;
    public double mExitTime;
}
/** RecordArea[/z] **/


[System.Serializable]
public class StatsArea
{
    /// <summary>
    /// Level and area names are the keys StatsSaveData uses to rebuild its nested lookup after
    /// deserializing.
    /// </summary>
    public string mLevelName;
    public string mAreaName;
    public double mFirstEnterTime;
    public int mTotalPlayNum;
    public double mTotalPlayTime;
}
/** StatsArea[/z] **/


[System.Serializable]
public class PlaySaveData
{
    [SerializeField]
    private int mClearLevelMax;
    [SerializeField]
    private HashSet<string> mProgressFlags;
    [SerializeField]
    private Dictionary<string, int> mCollectGhostProgress;
    [SerializeField]
    private Coordinate mRestartCoordinate;
    [SerializeField]
    private bool mIsEnableCollection;
    [SerializeField]
    private int mChapterIdx;

    public static PlaySaveData gi()
    {
        return SaveData.gi().GetPlaySaveData();
    }
    
    public void CloneTo(out int clear_level_max,
                        out bool is_enable_collection,
                        out Coordinate restart_coordinate,
                        out string[] progress_flag_array,
                        out KeyValue<string, int>[] collect_ghost_progress_array,
                        out int chapter_idx)
    {
        clear_level_max = this.mClearLevelMax;
        is_enable_collection = this.mIsEnableCollection;
        restart_coordinate = KuuSerialize.DeepClone<Coordinate>(mRestartCoordinate);
        // Collections cross as arrays: the flag set becomes a string array and the ghost
        // dictionary a key-value array, and CloneFrom reverses both.
        KuuDic.HashSetToArray<string>(out progress_flag_array, mProgressFlags);
        KuuDic.DictionaryToKeyValueArray<string, int>(out collect_ghost_progress_array, mCollectGhostProgress);
        chapter_idx = mChapterIdx;
    }
    
    public void CloneFrom(int clear_level_max,
                          bool is_enable_collection,
                          Coordinate restart_coordinate,
                          string[] progress_flag_array,
                          KeyValue<string, int>[] collect_ghost_progress_array,
                          int chapter_idx)
    {
        this.mClearLevelMax = clear_level_max;
        this.mIsEnableCollection = is_enable_collection;
        mRestartCoordinate = KuuSerialize.DeepClone<Coordinate>(restart_coordinate);
        mProgressFlags = KuuDic.ArrayToHashSet<string>(progress_flag_array);
        mCollectGhostProgress = KuuDic.KeyValueArrayToDictionary<string, int>(collect_ghost_progress_array);
        mChapterIdx = chapter_idx;
    }
    
    public PlaySaveData()
    {
        // -1 means no level cleared and no chapter reached yet, so clearing level 0 raises the
        // maximum to 0.
        this.mClearLevelMax = -1;
        this.mChapterIdx = -1;
        this.mProgressFlags = new HashSet<string>();
        this.mIsEnableCollection = true;
        this.mCollectGhostProgress = new Dictionary<string, int>();
    }

    public void UpgradeVersion()
    {
    }

    /// <summary>
    /// Keeps the highest index. Starting from -1, ClearLevel(2) gives 2, and a later ClearLevel(1)
    /// leaves it at 2.
    /// </summary>
    public void ClearLevel(int level_idx)
    {
        this.mClearLevelMax = Mathf.Max(this.mClearLevelMax, level_idx);
    }

    /// <summary>
    /// Entering level n marks every level below it as cleared: EnterLevel(3) raises -1 to 2, while
    /// EnterLevel(0) leaves -1.
    /// </summary>
    public void EnterLevel(int level_idx)
    {
        this.mClearLevelMax = Mathf.Max(this.mClearLevelMax, level_idx - 1);
    }

    /// <summary>
    /// True for every index up to the maximum, so levels count as cleared in order.
    /// </summary>
    public bool IsClearLevel(int level_idx)
    {
        return (this.mClearLevelMax >= level_idx);
    }

    public void ReachChapter(int chapter_idx)
    {
        this.mChapterIdx = Mathf.Max(this.mChapterIdx, chapter_idx);
    }

    public int GetChapterIdx()
    {
        return mChapterIdx;
    }

    public int GetClearLevelIdxMax()
    {
        return mClearLevelMax;
    }

    public int GetEnterLevelIdxMax()
    {
        // Returns the level after the highest cleared one, capped at the last index of
        // Cons.cProductLevels. With nothing cleared this is 0; with 5 levels and 4 cleared, min(5,
        // 4) gives 4.
        return Mathf.Min((this.mClearLevelMax + 1), Cons.cProductLevels.Length - 1);
    }

    public bool IsDoneProgress(string progress_name)
    {
        return this.mProgressFlags.Contains(progress_name);
    }

    /// <summary>
    /// Returns true only the first time a name is added, so callers can react once.
    /// </summary>
    public bool ClearProgress(string progress_name)
    {
        if (!this.IsDoneProgress(progress_name))
        {
            mProgressFlags.Add(progress_name);
            return true;
        }
        return false;
    }

    public void ResetAllProgresses()
    {
        this.mProgressFlags.Clear();
    }

    public void Dump()
    {
        Debug.Log(this.mProgressFlags.Count);
    }

    public bool IsEmpty()
    {
        // Ghost progress, chapter and restart coordinate are not considered here.
        return this.mProgressFlags.Count <= 0 && this.mClearLevelMax < 0;
    }

    /// <summary>
    /// An entry of -1 is how TryProgressGhost registers an id, so that entry still counts as not
    /// found.
    /// </summary>
    public bool IsFindGhost(string collect_ghost_id)
    {
        if (!this.mCollectGhostProgress.ContainsKey(collect_ghost_id))
        {
            return false;
        }
        else
        {
            return (this.mCollectGhostProgress[collect_ghost_id] >= 0);
        }
    }
    
    public int GetGhostProgress(string collect_ghost_id)
    {
        // An unfound ghost reads as 0, the same as a found ghost at progress 0; IsFindGhost tells
        // the two apart.
        if (!this.IsFindGhost(collect_ghost_id))
        {
            return 0;
        }
        else
        {
            return this.mCollectGhostProgress[collect_ghost_id];
        }
    }

    public bool TryProgressGhost(string collect_ghost_id, int progress)
    {
        // Unknown ids are registered at -1 before comparing, so any progress of 0 or more is
        // accepted the first time. Passing -1 for a new id adds an entry that still reads as not
        // found and returns false.
        if(!this.mCollectGhostProgress.ContainsKey(collect_ghost_id))
        {
            this.mCollectGhostProgress.Add(collect_ghost_id, -1);
        }

        // Only strictly higher progress is stored: from 0, passing 2 returns true, then passing 2
        // or 1 returns false.
        if (this.mCollectGhostProgress[collect_ghost_id] < progress)
        {
            this.mCollectGhostProgress[collect_ghost_id] = progress;
            return true;
        }

        return false;
    }

    public bool IsGhostProgressToDo(CollectGhostInfo ghost_info)
    {
        // The ghost info's name is the dictionary key.
        if (!this.IsFindGhost(ghost_info.name))
        {
            return false;
        }
        int ghost_progress = this.GetGhostProgress(ghost_info.name);
        return ghost_info.IsProgressToDo(ghost_progress);
    }

    public void SaveCurrentCoordinate()
    {
        // Needs the same live player and stage area as Coordinate.MakeCurrentCoordinate.
        mRestartCoordinate = Coordinate.MakeCurrentCoordinate();
    }

    public Coordinate GetRestartCoordinate()
    {
        return mRestartCoordinate;
    }

    public void EnableCollection()
    {
        mIsEnableCollection = true;
    }

    public void DisableCollection()
    {
        mIsEnableCollection = false;
    }

    public bool IsEnableCollection()
    {
        return mIsEnableCollection;
    }

    /// <summary>
    /// A chapter counts as reached when the preset's clear level N is exceeded, or when level N is
    /// cleared and each of the three progress names is either invalid per StageInfo.IsValidProgress
    /// or done. With N = 2, a saved maximum of 3 returns true at once, a maximum of 2 needs the
    /// progress checks, and 1 returns false.
    /// </summary>
    public bool CalcIsReachChapter(ChapterInfo chapter_info)
    {
        if (IsClearLevel(chapter_info.mPlaySaveDataInfo.mClearLevelMax + 1))
        {
            return true;
        }
        if(IsClearLevel(chapter_info.mPlaySaveDataInfo.mClearLevelMax))
        {
            // An invalid name counts as met, so a chapter needs only its valid names to be done.
            bool is_done_progress1 = !StageInfo.IsValidProgress(chapter_info.mProgressName1) || IsDoneProgress(chapter_info.mProgressName1);
            bool is_done_progress2 = !StageInfo.IsValidProgress(chapter_info.mProgressName2) || IsDoneProgress(chapter_info.mProgressName2);
            bool is_done_progress3 = !StageInfo.IsValidProgress(chapter_info.mProgressName3) || IsDoneProgress(chapter_info.mProgressName3);
            if (is_done_progress1 && is_done_progress2 && is_done_progress3)
            {
                return true;
            }
        }
        
        return false;
    }
}
/** PlaySaveData[/z] **/
