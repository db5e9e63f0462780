/// <summary>
/// An object that the collection records once it is found.
/// </summary>
public interface ICollectObj
{
    string GetCollectObjId();
    bool IsValidCollect();
}
