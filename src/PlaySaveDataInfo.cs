/*
 * Asset form of PlaySaveData, holding the same six values in serializable fields and arrays.
 * DataToInfo fills these fields from live data through CloneTo. InfoToData writes them back into a
 * given instance through CloneFrom, as SaveData.ResetPlaySaveData does with a fresh instance.
 */
using UnityEngine;

public class PlaySaveDataInfo : ScriptableObject
{
    [SerializeField] public int mClearLevelMax;
    [SerializeField] public Coordinate mRestartCoordinate;
    [SerializeField] public bool mIsEnableCollection;
    [SerializeField] public KeyValue<string, int>[] mCollectGhostProgressKeyValues;
    [SerializeField] public string[] mProgressFlagsArray;
    public int mChapterIdx;

    public void DataToInfo(PlaySaveData play_save_data)
    {
        play_save_data.CloneTo(out mClearLevelMax, out mIsEnableCollection, out mRestartCoordinate, out mProgressFlagsArray, out mCollectGhostProgressKeyValues, out mChapterIdx);
    }

    public void InfoToData(ref PlaySaveData playSaveData)
    {
        playSaveData.CloneFrom(mClearLevelMax, mIsEnableCollection, mRestartCoordinate, mProgressFlagsArray, mCollectGhostProgressKeyValues, mChapterIdx);
    }
}
/** PlaySaveDataInfo[/z] **/
