// Kui: picks one of its options with left/right while the cursor is on it; mOnChangeIndex hears each change.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class KuiArrowSelector : OnPressCaller
{
    /// <summary> The options' texts (their count is the range of Index). </summary>
    public string[] mOptions = new string[0];
    /// <summary> Invoked with the new index when the player changes it (not on ResetIdx). </summary>
    public UnityEvent<int> mOnChangeIndex = new UnityEvent<int>();

    [SerializeField, Child("Label", mNullable: true)]
    Text mLabel;

    int mIdx;

    public int Index => mIdx;

    public void ResetIdx(int idx)
    {
        mIdx = idx;
        RefleshLabel();
    }

    internal override bool OnCursorInput(Veci2 move)
    {
        int count = mOptions == null ? 0 : mOptions.Length;
        if (move.x == 0 || count == 0) return false;
        // Wraps around at both ends.
        mIdx = ((mIdx + move.x) % count + count) % count;
        RefleshLabel();
        mOnChangeIndex.Invoke(mIdx);
        return true;
    }

    void RefleshLabel()
    {
        if (mLabel != null && mOptions != null && mIdx >= 0 && mIdx < mOptions.Length) mLabel.text = mOptions[mIdx];
    }
}
