/// <summary>
/// Background music by clip name. Non means "no music".
/// </summary>
public enum BgmList
{
    Non,
    Logo2,
    BGM_OpeningMain2,
    LastZipperRollIiCu,
}
