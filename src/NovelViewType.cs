/// <summary>
/// Which message view shows a talk line.
/// </summary>
public enum NovelViewType
{
    Balloon,
    Monologue,
    Still,
}
