using System.Collections.Generic;
using Kuu;
using Steamworks;
using UnityEngine;

/// <summary>
/// Asset listing action icon configs. GetEnumerator lets foreach run directly over the asset.
/// </summary>
[CreateAssetMenuAttribute(fileName = "ActionIconConfigs", menuName = "lit/ActionIconConfigs")]
public class ActionIconConfigs : ScriptableObject
{
	public List<ActionIconConfig> Configs;
	public System.Collections.Generic.IEnumerator<ActionIconConfig> GetEnumerator()
	{
		foreach(var item in Configs)
		{
			yield return item;
		}
	}
}

// SteamManagerとやることは同じだけど、オブジェクトは1つしかないのでこれでいいもんとする。
public class SteamDirector: CacheBehaviour
{
    /// <summary>
    /// Steam is started through this manager in Init and updated from Update.
    /// </summary>
    [SerializeField][Me(true)] SteamManager mSteamManager;
    /// <summary>
    /// Local mirror of each achievement's unlocked state, filled in when stats are received.
    /// </summary>
    class Achievement_t
    {
        public eAchievement m_eAchievementID;
        public bool m_bAchieved;

        /// <summary>
        /// Creates an Achievement. You must also mirror the data provided here in https://partner.steamgames.com/apps/achievements/yourappid
        /// </summary>
        /// <param name="achievementID">The "API Name Progress Stat" used to uniquely identify the achievement.</param>
        public Achievement_t(eAchievement achievementID)
        {
            m_eAchievementID = achievementID;
            m_bAchieved = false;
        }
    }
    Achievement_t[] m_Achievements;

    // Our GameID
    private CGameID m_GameID;

    // Did we get the stats from Steam?
    private bool m_bRequestedStats;
    private bool m_bStatsValid;

    // Should we store stats this frame?
    private bool m_bStoreStats;

    protected Callback<UserStatsReceived_t> m_UserStatsReceived;
    protected Callback<UserStatsStored_t> m_UserStatsStored;
    protected Callback<UserAchievementStored_t> m_UserAchievementStored;

	public static SteamDirector gi() {
		return GlobalReference.gi().GetSteamDirector();
	}

    /// <summary>
    /// Quits if Steam failed to start or asks to relaunch the game through Steam. In that case the
    /// callbacks are never registered.
    /// </summary>
    public void Init()
    {
        mSteamManager.Init();

        if (!SteamManager.Initialized || SteamAPI.RestartAppIfNecessary(SteamUtils.GetAppID())) {
            Application.Quit();
            return;
        }

        // Entry i is (eAchievement)i, so eAchievement must run from 0 to 13 without gaps.
        // IsUnlockAchievementLocal indexes this array by enum value.
        m_Achievements = new Achievement_t[14];
        for (int i = 0; i < m_Achievements.Length; ++i) {
            m_Achievements[i] = new Achievement_t((eAchievement)i);
        }

        // Cache the GameID for use in the Callbacks
        m_GameID = new CGameID(SteamUtils.GetAppID());

        // Kept in fields so the callbacks stay registered.
        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

        // These need to be reset to get the stats upon an Assembly reload in the editor.
        m_bRequestedStats = false;
        m_bStatsValid = false;
    }
    private void Update()
    {
        if (!SteamManager.Initialized) return;

        mSteamManager.MyUpdate();

        // RequestCurrentStats is retried every frame until it returns true.
        if (!m_bRequestedStats) {
            // Is Steam Loaded? if no, can't get stats, done
            if (!SteamManager.Initialized) {
                m_bRequestedStats = true;
                return;
            }
            bool request_ret = SteamUserStats.RequestCurrentStats();
            Debug.Log("SteamUserStats.RequestCurrentStats()");
            m_bRequestedStats = request_ret;
            // If the call failed, we'll try to request them again until it works.
        }

        // Nothing is stored until stats have been received, so unlocks made earlier wait here with
        // m_bStoreStats set.
        if (!m_bStatsValid) return;

        if (m_bStoreStats) {
            // The play time is truncated to whole units by the int cast.
            SteamUserStats.SetStat("TotalPlayTime", (int)StatsSaveData.gi().mGameTime);
            SteamUserStats.SetStat("ChapterUnlock", StatsSaveData.gi().mChapterUnlockIdx);
            SteamUserStats.SetStat("CollectObjCount", StatsSaveData.gi().CalcCollectObjCount());
            bool bSuccess = SteamUserStats.StoreStats();
            // If this failed, we never sent anything to the server, try
            // again later.
            m_bStoreStats = !bSuccess;
        }

        // デバッグキー P でクリアデータリセット
        if (MyInput.gi().GetDebugKeyDown(UnityEngine.InputSystem.Key.P)) {
            SteamUserStats.ResetAllStats (true);
            SteamUserStats.RequestCurrentStats();
            Debug.Log("SteamUserStats.ResetAllStats(true)");
            Debug.Log("SteamUserStats.RequestCurrentStats()");
        }
    }

    /// <summary>
    /// Without Steam this only logs. Otherwise the unlock is sent by the next store in Update.
    /// </summary>
    public void TryUnlockAchievement(eAchievement achievement)
    {
        if (!SteamManager.Initialized) {
            // just log
            Debug.Log($"Achievement[{achievement}] is unlocked!");
            return;
        }
        SteamUserStats.SetAchievement(KuuEnum.ToString(achievement));
        m_bStoreStats = true;
    }

    public bool IsUnlockAchievementLocal(eAchievement achievement) {
        // False without Steam and before stats are received.
        if (!SteamManager.Initialized) return false;
        return m_Achievements[(int)achievement].m_bAchieved;
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!SteamManager.Initialized) return;
        
        // Callbacks for other games are ignored. On success the local play time is overwritten
        // with the Steam value.
        if ((ulong)m_GameID == pCallback.m_nGameID) {
            if (EResult.k_EResultOK == pCallback.m_eResult) {
                Debug.Log("Received stats and achievements from Steam\n");

                m_bStatsValid = true;

                // load achievements
                foreach (Achievement_t ach in m_Achievements) {
                    if (!SteamUserStats.GetAchievement(KuuEnum.ToString(ach.m_eAchievementID), out ach.m_bAchieved)) {
                        Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.m_eAchievementID + "\nIs it registered in the Steam Partner site?");
                    }
                }

                if (SteamUserStats.GetStat("TotalPlayTime", out int cur_play_time)) {
                    StatsSaveData.gi().mGameTime = cur_play_time;
                }
            } else {
                Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    private void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        Debug.Log("OnUserStatsStored");
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID) {
            if (EResult.k_EResultOK == pCallback.m_eResult) {
                Debug.Log("StoreStats - success");
            } else if (EResult.k_EResultInvalidParam == pCallback.m_eResult) {
                // One or more stats we set broke a constraint. They've been reverted,
                // and we should re-iterate the values now to keep in sync.
                Debug.Log("StoreStats - some failed to validate");
                // Fake up a callback here so that we re-load the values.
                UserStatsReceived_t callback = new UserStatsReceived_t();
                callback.m_eResult = EResult.k_EResultOK;
                callback.m_nGameID = (ulong)m_GameID;
                OnUserStatsReceived(callback);
            } else {
                Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: An achievement was stored
    //-----------------------------------------------------------------------------
    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        Debug.Log("OnAchievementStored");
        // We may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID) {
            // A max progress of 0 means a full unlock rather than a progress update.
            if (0 == pCallback.m_nMaxProgress) {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            } else {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }
}
