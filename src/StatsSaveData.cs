/*
 * Play statistics: total game time, highest unlocked chapter and cleared level, scenario end
 * flags, collected-object states, and per-area visit totals. Area totals live in a level-to-area
 * nested dictionary that is not written directly. The System.Runtime.Serialization callbacks
 * flatten it to mStatsAreaArray before writing and rebuild it after reading, keyed by each
 * record's own level and area names. Outside deserialization, PushRecordArea is the only method
 * here that adds area records.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

[Serializable]
public class StatsSaveData
{
    public double mGameTime;
    /// <summary>
    /// FormerlySerializedAs lets Unity load values saved under the old field name.
    /// </summary>
    [FormerlySerializedAs("mChapterOpenIdx")] public int mChapterUnlockIdx;

    private Dictionary<string, Dictionary<string, StatsArea>> mStatsAreaDictionary;
    [SerializeField] private Dictionary<string, eCollectState> mCollectObjStates;
    [SerializeField] private StatsArea[] mStatsAreaArray;
    public bool mIsScenarioEndSleep;
    public bool mIsScenarioEndGood;
    /// <summary>
    /// Set to -1 at construction and raised only through TrySyncClearLevelMax.
    /// </summary>
    private int mClearLevelMax;

    
    public static StatsSaveData gi()
    {
        return SaveData.gi().GetStatsSaveData();
    }

    public StatsSaveData()
    {
        this.mGameTime = 0;
        this.mChapterUnlockIdx = -1;
        this.mStatsAreaDictionary = new Dictionary<string, Dictionary<string, StatsArea>>();
        this.mCollectObjStates = new Dictionary<string, eCollectState>();
        this.mIsScenarioEndSleep = false;
        this.mIsScenarioEndGood = false;
        this.mClearLevelMax = -1;
    }
    
    /// <summary>
    /// Creates the level and area entries on first use and fixes the first enter time then; each
    /// call adds one visit and its duration. Visits from 10 to 25 and then 40 to 50 leave a first
    /// enter of 10, a count of 2 and a total of 25. Always returns true.
    /// </summary>
    public bool PushRecordArea(string level_name, string area_name, RecordArea record_area)
    {
        if (!mStatsAreaDictionary.ContainsKey(level_name))
        {
            mStatsAreaDictionary.Add(level_name, new Dictionary<string, StatsArea>());
        }
        var area_dictionary = mStatsAreaDictionary[level_name];
        if (!area_dictionary.ContainsKey(area_name))
        {
            var new_stats_area = new StatsArea 
            {
                mFirstEnterTime = record_area.mEnterTime
            };
            area_dictionary.Add(area_name, new_stats_area);
        }
        var stats_area = area_dictionary[area_name];
        // The names are rewritten on each push because OnDeserialized uses them as the rebuild
        // keys.
        stats_area.mLevelName = level_name;
        stats_area.mAreaName = area_name;
        stats_area.mTotalPlayNum += 1;
        stats_area.mTotalPlayTime += (record_area.mExitTime - record_area.mEnterTime);
        
        return true;
    }

    private bool IsExistStatsArea(string level_name, string area_name)
    {
        return (this.mStatsAreaDictionary.ContainsKey(level_name)
                && this.mStatsAreaDictionary[level_name].ContainsKey(area_name));
    }

    public StatsArea GetStatsArea(string level_name, string area_name)
    {
        if (!IsExistStatsArea(level_name, area_name))
        {
            // A missing area is logged as an error and returns null, so callers must handle null.
            Debug.LogErrorFormat("記録がないエリア[" + level_name + ", " + area_name + "]のStatsを取得した");
            return null;
        }

        return this.mStatsAreaDictionary[level_name][area_name];
    }

    /// <summary>
    /// The action may edit a record but must not push new areas while iterating, because changing a
    /// dictionary during enumeration throws.
    /// </summary>
    public void ForEachStats(Action<StatsArea> action)
    {
        foreach (string level_name in mStatsAreaDictionary.Keys)
        {
            var area_dictionary = mStatsAreaDictionary[level_name];
            foreach (string area_name in area_dictionary.Keys)
            {
                var stats_area = area_dictionary[area_name];
                action(stats_area);
            }
        }
    }

    public bool IsEmpty()
    {
        // Collected objects and scenario flags do not make the data count as non-empty.
        return mGameTime == 0 && mStatsAreaDictionary.Count == 0;
    }

    public bool IsFindCollectObj(string collect_obj_id)
    {
        if (!this.mCollectObjStates.ContainsKey(collect_obj_id))
        {
            return false;
        }
        
        // Any state whose numeric value is 1 or more counts as found.
        return 1 <= (int)this.mCollectObjStates[collect_obj_id];
    }

    /// <summary>
    /// Adds an unknown id as Find, or raises a state below 1 to Find. A call on an already found id
    /// only logs a warning.
    /// </summary>
    public void FindCollectObj(string collect_obj_id)
    {
        if (!this.mCollectObjStates.ContainsKey(collect_obj_id))
        {
            this.mCollectObjStates.Add(collect_obj_id, eCollectState.Find);
        }
        else if ((int)(this.mCollectObjStates[collect_obj_id]) < 1)
        {
            this.mCollectObjStates[collect_obj_id] = eCollectState.Find;
        }
        else
        {
            Debug.LogWarningFormat("CollectObj[{0}] is already finded.", collect_obj_id);
        }
    }

    [System.Runtime.Serialization.OnSerializing]
    private void OnSerializing(System.Runtime.Serialization.StreamingContext context)
    {
        // Flattens every level's area records into one array, which is the form that gets written.
        var stats_areas = new List<StatsArea>();
        foreach (var area_dictionary in this.mStatsAreaDictionary.Values)
        foreach (var stats_area in area_dictionary.Values)
        {
            stats_areas.Add(stats_area);
        }
        this.mStatsAreaArray =  stats_areas.ToArray();
    }

    [System.Runtime.Serialization.OnSerialized]
    private void OnSerialized(System.Runtime.Serialization.StreamingContext context)
    {
    }

    [System.Runtime.Serialization.OnDeserialized]
    private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
    {
        // Rebuilds with Add, so two records with the same level and area names make
        // deserialization throw.
        mStatsAreaDictionary = new Dictionary<string, Dictionary<string, StatsArea>>();
        foreach (StatsArea stats_area in this.mStatsAreaArray)
        {
            if (!this.mStatsAreaDictionary.ContainsKey(stats_area.mLevelName))
            {
                this.mStatsAreaDictionary.Add(stats_area.mLevelName,
                                              new Dictionary<string, StatsArea>());
            }
            this.mStatsAreaDictionary[stats_area.mLevelName].Add(stats_area.mAreaName, stats_area);
        }
    }

    [System.Runtime.Serialization.OnDeserializing]
    private void OnDeserializing(System.Runtime.Serialization.StreamingContext context)
    {
    }

    public int CalcCollectObjCount()
    {
        // Counts every recorded id, whatever its state.
        return this.mCollectObjStates.Count;
    }

    /// <summary>
    /// Both sync methods only raise their value, so an older figure is ignored: from 3, syncing 2
    /// keeps 3.
    /// </summary>
    public void TrySyncClearLevelMax(int clear_level_max)
    {
        this.mClearLevelMax = Mathf.Max(this.mClearLevelMax, clear_level_max);
    }

    public void TrySyncChapterIdx(int chapter_idx)
    {
        this.mChapterUnlockIdx = Mathf.Max(this.mChapterUnlockIdx, chapter_idx);
    }

    public int GetClearLevelMax()
    {
        return this.mClearLevelMax;
    }
}
