/// <summary>
/// Entry point for area changes that places the player at this transform, facing right, on the
/// enclosing StageArea's default layer.
/// </summary>
public class AreaInAnchor : CacheBehaviour, IAreaInObj {
    //-------- IAreaInObj --------
    public AreaInInfo GetAreaInInfo() {
        StageArea stage_area = StageArea.FindInParent(this);
        return new AreaInInfo() {
            mIsRight = true,
            mPosition = transform.position,
            mStageArea = stage_area,
            mStageLayer = stage_area.GetDefaultLayer(),
        };
    }

    public void OnAreaInCompolete() {}
}
