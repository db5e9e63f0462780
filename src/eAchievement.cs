/// <summary>
/// Steam achievements by API name. SteamDirector indexes its table by value, so the values run
/// from 0 without gaps.
/// </summary>
public enum eAchievement
{
    clear_chapter1,
    clear_chapter2,
    clear_chapter3,
    scenario_end_sleep,
    scenario_end_good,
    all_collect,
    INTERPHONE_MANY,
    TEA_WITH_KETTLE,
    TossToilet,
    TossJuice,
    PigeonEntry,
    Light,
    Dinosaur2_Get_Reaction,
    // A ghost's reaction achievement that only scene data names (Ghost.mReactionAchievements).
    GhostReaction,
}
