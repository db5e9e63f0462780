namespace Constant
{
    /// <summary>
    /// Level indexes named in code.
    /// </summary>
    public enum eLevelIndex
    {
        Tl1Ex,
    }
}
