/*
 * Achievement backend on Steamworks.NET implementing IAchivement. When SteamManager is
 * initialised, the constructor registers stats callbacks and requests the current stats.
 * OnUserStatsReceived then copies each Steam stat and achievement flag into the shared
 * Achivement.achivements entries. UnlockAchivement either increments a counted stat or sets a
 * plain achievement, then stores stats to Steam, and OnUserStatsStored reports the result.
 */
using UnityEngine;
using Steamworks;
using CrossingSouls.Core;

public class SteamController : IAchivement
{
    private CGameID m_GameID;
    /// <summary>
    /// The Callback objects are kept in fields so they stay referenced as long as this controller
    /// lives.
    /// </summary>
    private Callback<GameOverlayActivated_t> m_GameOverlayActivated;
    private Callback<UserAchievementStored_t> m_UserAchievementStored;
    private Callback<UserStatsReceived_t> m_UserStatsReceived;
    private Callback<UserStatsStored_t> m_UserStatsStored;

    public GameObject achivePrefab;
    public bool debug = true;

    public AchivementEnum achivement = AchivementEnum.ACHI_INV_VHS;
    private GameObject achivementStatus;

	public SteamController()
	{
        // Without Steam the constructor returns early. No callbacks are registered and m_GameID
        // keeps its default value.
        if (!SteamManager.Initialized)
        {
            return;
        }

        // The app id is kept so each callback handler can ignore results that belong to another
        // game.
        m_GameID = new CGameID(SteamUtils.GetAppID());

        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

        //To load progress
        SteamUserStats.RequestCurrentStats();
    }

    private void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                UnityEngine.Debug.Log("StoreStats - success");
            }
            else if (pCallback.m_eResult == EResult.k_EResultInvalidParam)
            {
                //Reset
                UnityEngine.Debug.Log("StoreStats - some failed to validate");

                // When Steam rejects some values, the handler builds a successful stats-received
                // result and runs it, so local entries are re-read from Steam's current values.
                UserStatsReceived_t callback = new UserStatsReceived_t();
                callback.m_eResult = EResult.k_EResultOK;
                callback.m_nGameID = (ulong)m_GameID;

                OnUserStatsReceived(callback);
            }
            else
            {
                UnityEngine.Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                UnityEngine.Debug.Log("Received stats and achievements from Steam\n");

                foreach (var v in Achivement.achivements)
                {
                    var currAchi = v.Value;

                    // A currentAmount of -1 marks an achievement with no counted stat. Other
                    // entries also read the stat named from achivementID plus "_STATS", while the
                    // achievement flag is named from the dictionary key.
                    if (currAchi.currentAmount != -1)
                    {
                        SteamUserStats.GetStat(currAchi.achivementID.ToString() + "_STATS", out currAchi.currentAmount);
                    }

                    SteamUserStats.GetAchievement(v.Key.ToString(), out currAchi.achive);
                }
            }
            else
            {
                UnityEngine.Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            // A maximum progress of 0 means a full unlock. Any other value is a progress
            // notification.
            if (pCallback.m_nMaxProgress == 0)
            {
                UnityEngine.Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            }
            else
            {
                UnityEngine.Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }

    public void UnlockAchivement(AchivementEnum achivement)
    {
        //SetAchievement - State Update
        //StoreStats          - Send Server

        Achivement currentAchi = Achivement.achivements[achivement];
        
        // Counted entries send the new count through a prefix increment; a count of 2 sends 3.
        // Counted entries never call SetAchievement here.
        if(currentAchi.currentAmount != -1)
        {
            SteamUserStats.SetStat(achivement.ToString() + "_STATS", ++currentAchi.currentAmount);
        }
        else
        {
            SteamUserStats.SetAchievement(achivement.ToString());
        }

        // SetStat and SetAchievement change the local copy only. StoreStats sends them to the
        // server.
        SteamUserStats.StoreStats();
    }

    /// <summary>
    /// Sets the stat locally without storing it. StoreStats must be called afterwards to send it.
    /// </summary>
    public void RestoreStat(AchivementEnum achivement, int count)
    {
        SteamUserStats.SetStat(achivement.ToString() + "_STATS", count);
    }

    public void StoreStats()
    {
        SteamUserStats.StoreStats();
    }

    public void ResetAchivements()
    {
        UnityEngine.Debug.Log("Reset Steam Stats");

        // Passing true also clears achievements. The request that follows reloads stats, and
        // OnUserStatsReceived then refreshes the local entries.
        SteamUserStats.ResetAllStats(true);
        SteamUserStats.RequestCurrentStats();
    }
}
