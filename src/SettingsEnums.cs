/// <summary>
/// Languages of the text. Length counts them; the other spellings name the same languages.
/// </summary>
public enum eLanguage
{
    Japanese,
    English,
    ZhCn,
    ZhTw,
    French,
    Length,
    US_EN = English,
    us_en = English,
    usEn = English,
    FR = French,
    fr = French,
}

/// <summary>
/// Window resolutions, largest first with no gaps (Global.CalcMaxFitResolutionForDisplay walks them).
/// </summary>
public enum eResolution
{
    _2560_1440,
    _1920_1080,
    _1600_900,
    _1440_810,
    _1366_768,
    _1280_720,
    _960_540,
}

/// <summary>
/// Quality levels, rising with quality (Global.IsQualityGrEq compares them).
/// </summary>
public enum eGameQualityLevel
{
    Medium,
}
