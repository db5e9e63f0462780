/// <summary>
/// Progress flags named in code; PlaySaveData keeps them by name.
/// </summary>
public enum StageProgress
{
    Non,
    House_StartHouseQte,
    Station_MeetTicketGate,
    Station_OpenTicketGate,
    Station_ClearGirlInTrain,
    Seaside_WetPlant,
    Seaside_OpenBreaker,
    Seaside_ClearWantJuice,
    Museum_ActivateMonkeyToHuman,
    Museum_ReceptionGiveCoasterParts,
    Museum_ReceptionFixAll,
    Museum_ClearReception,
}

public enum GhostProgressState
{
    ToDo,
}

public enum eCollectState
{
    // StatsSaveData counts 1 and above as found.
    Find = 1,
}

public enum eClothCategory
{
    Any,
}

public enum eGhostStampTalker
{
    This,
}

public enum FogDustType
{
    Indoor,
    Outdoor,
}

/// <summary>
/// Channels that can each switch a stage area's camera bounds off.
/// </summary>
public enum eValidCameraBoundsChannel
{
    CameraFocusArea,
    Moyamoya,
}

/// <summary>
/// How the player moves through an area change. Non and None both mean "no animation".
/// </summary>
public enum AreaChangeAnim
{
    Non,
    None = Non,
    Action,
    Turn,
    TurnFront,
    DepthHoleUp,
    DepthHoleDown,
}
