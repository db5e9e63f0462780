using UnityEngine;

/// <summary>
/// Someone who talks: where the balloon points and which view shows the lines.
/// </summary>
public interface ITalkHost
{
    Vector3 GetTalkRoot();
    NovelViewType ViewType { get; }
}
