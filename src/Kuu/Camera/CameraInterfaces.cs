// What the poser camera follows, how it is shaken, and when it is stepped.
using UnityEngine;

public interface ICameraTarget
{
    Vector3 GetFocusPosition();
}

public interface ICameraQuake
{
    // Offsets the camera position while active; returning true ends the quake.
    bool CtrlQuake(ref Vector3 true_pos);
}

public enum PoserUpdateType
{
    Normal,
    Fixed,
}
