/*
 * Per-stage data asset holding the first area and coordinate, the progress names with their
 * dependency edges, and the collectible objects and ghosts. Id lookups scan the arrays linearly.
 * GatherPreviousProgresses walks the dependency edges backwards from a progress, collecting it and
 * every progress that leads to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StageInfo : ScriptableObject
{
    public string mFirstAreaName;
    public CoordinateInfo mFirstCoordinate;
    public bool mIsDisableCollectionOnEntry;
    [EnumString(typeof(StageProgress))] public string[] mProgressNames;
    public ProgressFromTo[] mProgressDependencies;
    public CollectObjInfo[] mObjInfos;
    public CollectGhostInfo[] mGhostInfos;

    //-------- method --------
    public bool CalcHasObjWithId(string obj_id){
        foreach (var info in mObjInfos) {
            if(info.Id == obj_id){
                return true;
            }
        }
        return false;
    }

    public bool CalcHasGhostWithId(string ghost_id){
        foreach (var info in mGhostInfos) {
            if(info.Id == ghost_id){
                return true;
            }
        }
        return false;
    }   

    void GatherPreviousProgresses(ref List<string> progresses, string progress_name, int recur){
        // Depth guard: recursion stops at 100 levels and logs an error, returning whatever has
        // been gathered so far.
        if(recur >= 100){
            Debug.LogError("Too many recursive");
            return;
        }
        // Already-collected names are skipped, which keeps cycles and shared ancestors from being
        // walked twice.
        if(progresses.Contains(progress_name) == true){
            return;
        }
        progresses.Add(progress_name);
        for (int i = 0; i < mProgressDependencies.Length; i++) {
            if (mProgressDependencies[i].mTo == progress_name) {
                string from = mProgressDependencies[i].mFrom;
                GatherPreviousProgresses(ref progresses, from, recur + 1);
            }
        }
    }

    /// <summary>
    /// Example: with edges A-&gt;B and B-&gt;C, asking for C returns C, B, A. The requested
    /// progress is always first.
    /// </summary>
    public string[] GatherPreviousProgresses(string progress_name){
        List<string> progresses = new List<string>();
        GatherPreviousProgresses(ref progresses, progress_name, 0);
        return progresses.ToArray();
    }

    public string GetFirstAreaName(){
        return mFirstAreaName;
    }

    public bool IsFirstArea(string area_name){
        return string.IsNullOrEmpty(area_name) == false && mFirstAreaName == area_name;
    }

    public static bool IsValidProgress(string progress_name){
        // Null, empty and the literal "Non" all count as no progress.
        return string.IsNullOrEmpty(progress_name) == false && progress_name != "Non";
    }

    public CollectGhostInfo TryFindCollectGhostInfo(string collect_ghost_id){
        return mGhostInfos.FirstOrDefault(x => x.name == collect_ghost_id);
    }

    public CollectGhostInfo FindCollectGhostInfo(string collect_ghost_id){
        return TryFindCollectGhostInfo(collect_ghost_id);
    }
}
