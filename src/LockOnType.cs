/// <summary>
/// How the lock-on effect marks a target.
/// </summary>
public enum LockOnType
{
    Radial,
    ArrowUp,
    ArrowDown,
    Combination,
}

/// <summary>
/// Where the lock-on position of an action object is taken from.
/// </summary>
public enum eLockOnPosType
{
    Collider,
    Renderer,
    Direct,
}
