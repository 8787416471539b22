// A plain stand-in for the online achievements service, which needs a signed-in player: it reports
// no connection and no panel, and its other calls do nothing (the local achievements still work).

/// The online achievements service, never connected here.
public class SteamAchievements : AchievementsOnlineService
{
	public bool IsConnected()
	{
		return false;
	}

	public bool HasOnlineAchievementsPanel()
	{
		return false;
	}

	/// No panel to show.
	public void ShowOnlineAchievementsPanel()
	{
	}

	/// Nothing to synchronize with.
	public void SynchronizeAchievements(Achievements achievements)
	{
	}

	/// Nothing to unlock online.
	public void UnlockAchievement(Achievements.AchievementType type)
	{
	}
}
