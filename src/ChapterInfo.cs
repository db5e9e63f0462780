/*
 * Chapter asset. It pairs a PlaySaveDataInfo preset, hidden stage and coordinate references, and
 * three StageProgress names stored as strings, which PlaySaveData.CalcIsReachChapter checks
 * against the player's progress.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ChapterInfo : ScriptableObject
{
    public PlaySaveDataInfo mPlaySaveDataInfo;
    [HideInInspector] public StageInfo mStage;
    [HideInInspector] public CoordinateInfo mCoordinateInfo;

    [EnumString(typeof(StageProgress))]
    public string mProgressName1;
    [EnumString(typeof(StageProgress))]
    public string mProgressName2;
    [EnumString(typeof(StageProgress))]
    public string mProgressName3;
}
