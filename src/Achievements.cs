/*
 * Keeps the player's achievements as a list of flags indexed by AchievementType, and passes each
 * unlock to an optional on-screen notifier and an online service. Unlocking sets the local flag
 * and notifies the player only the first time. The online service is told on every call.
 * UnlockAchievement also awards two compound achievements: ALL_KEYS once all four area-key flags
 * are set, and GET_ALL_ACHIEVMENTS once every earlier flag is set. ConnectOnline creates the
 * online service and syncs it with this object.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Achievements
{
    /// <summary>
    /// Runtime links are kept out of serialization, so a serialized copy carries only the flag
    /// list.
    /// </summary>
    [System.NonSerialized]
    AchievementsOnlineService onlineService = null;

    [System.NonSerialized]
    AchievementNotification achievementNotification = null;

    /// <summary>
    /// Holds one flag per enum value below ACHIEVEMENTS_COUNT, read by the enum's integer value;
    /// for example UNLOCK_GARDEN reads slot 8.
    /// </summary>
    private List<bool> achievments = new List<bool>();

    public enum AchievementType
    {
        GOOD_START                      =  0,
        FIRST_KEY                       =  1,
        VILLAGE_KEYS                    =  2,
        GARDEN_KEYS                     =  3,
        CASTLE_KEYS                     =  4,
        TOWER_KEYS                      =  5,
        ALL_KEYS                        =  6,
        GOOD_STUDENT                    =  7,
        UNLOCK_GARDEN                   =  8,
        UNLOCK_CASTLE                   =  9,
        UNLOCK_TOWER                    = 10,
        UNLOCK_VILLAGE_SEGMENT_2        = 11,
        UNLOCK_VILLAGE_SEGMENT_3        = 12,
        UNLOCK_GARDEN_SEGMENT_2         = 13,
        UNLOCK_GARDEN_SEGMENT_3         = 14,
        UNLOCK_CASTLE_SEGMENT_2         = 15,
        UNLOCK_CASTLE_SEGMENT_3         = 16,
        UNLOCK_TOWER_SEGMENT_2          = 17,
        UNLOCK_TOWER_SEGMENT_3          = 18,
        FINISH_ALL_LEVELS_IN_VILLAGE    = 19,
        FINISH_ALL_LEVELS_IN_GARDEN     = 20,
        FINISH_ALL_LEVELS_IN_CASTLE     = 21,
        FINISH_ALL_LEVELS_IN_TOWER      = 22,
        FINISH_X_LEVES_WITHOUT_UNDO_OR_RESTART     = 23,
        GET_ALL_ACHIEVMENTS                         = 24,
        /// <summary>
        /// Equals 25, the length of the flag list. The aliases below reuse existing values to mark
        /// range bounds and add no slots.
        /// </summary>
        ACHIEVEMENTS_COUNT,

        FIRST_AREA_KEYS = VILLAGE_KEYS,
        LAST_AREA_KEYS = TOWER_KEYS,

        FIRST_UNLOCK_AREA = GOOD_STUDENT,

        FIRST_UNLOCK_SEGMENT = UNLOCK_VILLAGE_SEGMENT_2,

        FIRST_FINISH_ALL_LEVELS = FINISH_ALL_LEVELS_IN_VILLAGE
    }

    public Achievements()
    {
        // Fills all 25 slots with false so that indexing by any real achievement value stays in
        // range.
        for (int i = 0; i < (int)AchievementType.ACHIEVEMENTS_COUNT; i++)
        {
            achievments.Add(false);
        }
    }

    public void SetAchievementNotification(AchievementNotification achievementNotification)
    {
        this.achievementNotification = achievementNotification;
    }

    public void ConnectOnline()
    {
        onlineService = new SteamAchievements();

        if (onlineService != null)
        {
            onlineService.SynchronizeAchievements(this);
        }
    }

    public void SynchronizeAchievements()
    {
        if (onlineService != null)
        {
            onlineService.SynchronizeAchievements(this);
        }
    }

    public void ClearAchievementsDebug()
    {
        for (int i = 0; i < (int)AchievementType.ACHIEVEMENTS_COUNT; i++)
        {
            achievments[i] = false;
        }
    }

    public bool IsAchievementUnlocked(AchievementType type)
    {
        return achievments[(int)type];
    }

    public bool IsOnline()
    {
        // Reports online only when a service exists and it also reports a live connection.
        return onlineService != null && onlineService.IsConnected();
    }

    public bool HasOnlineAchievementsPanel()
    {
        return onlineService.HasOnlineAchievementsPanel();
    }

    public void ShowOnlineAchievementsPanel()
    {
        onlineService.ShowOnlineAchievementsPanel();
    }

    /// <summary>
    /// A repeat unlock leaves the flag alone and skips the notification, but is still forwarded
    /// online.
    /// </summary>
    void _UnlockAchievement(AchievementType type)
    {
        if (!achievments[(int)type])
        {
            achievments[(int)type] = true;

            if (achievementNotification)
            {
                achievementNotification.OnUnlockedAchievement(type);
            }
        }

        if (onlineService != null)
        {
            onlineService.UnlockAchievement(type);
        }
    }

    public void UnlockAchievement(AchievementType type)
    {
        _UnlockAchievement(type);

        // Runs only for the area-key achievements, values 2 to 5. For example, with village,
        // garden and castle already set, unlocking TOWER_KEYS makes slots 2 to 5 all true, which
        // awards ALL_KEYS.
        if (type >= AchievementType.FIRST_AREA_KEYS && type <= AchievementType.LAST_AREA_KEYS)
        {
            bool unlockAllKeys = true;
            for (int a = (int)AchievementType.FIRST_AREA_KEYS; a <= (int)AchievementType.LAST_AREA_KEYS; a++)
            {
                if (!achievments[a])
                {
                    unlockAllKeys = false;
                    break;
                }
            }

            if (unlockAllKeys)
            {
                _UnlockAchievement(AchievementType.ALL_KEYS);
            }
        }

        bool getAllAchievements = true;
        // Checks slots 0 to 23, which leaves out GET_ALL_ACHIEVMENTS itself. An ALL_KEYS unlocked
        // just above already counts here.
        for (int i = 0; i < (int)AchievementType.GET_ALL_ACHIEVMENTS; i++)
        {
            if (!achievments[i])
            {
                getAllAchievements = false;
                break;
            }
        }

        if (getAllAchievements)
        {
            _UnlockAchievement(AchievementType.GET_ALL_ACHIEVMENTS);
        }
    }
}
