/// <summary>
/// A progress flag (mTo) that implies an earlier one (mFrom).
/// </summary>
[System.Serializable]
public class ProgressFromTo
{
    public string mFrom;
    public string mTo;
}
