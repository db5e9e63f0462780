using UnityEngine;

/// <summary>
/// Where and how the player stands after entering an area.
/// </summary>
public class AreaInInfo
{
    public StageArea mStageArea;
    public StageLayer mStageLayer;
    public Vector3 mPosition;
    public bool mIsRight;
}
