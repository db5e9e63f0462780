/// <summary>
/// A place the player can enter an area through (door, linker, hole...).
/// </summary>
public interface IAreaInObj
{
    AreaInInfo GetAreaInInfo();
    void OnAreaInCompolete();
}

/// <summary>
/// A place the player leaves an area through, and where it leads.
/// </summary>
public interface IAreaOutObj
{
    IAreaInObj GetDestination();
}
