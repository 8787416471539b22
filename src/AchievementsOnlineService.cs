/// <summary>
/// An online achievements service that mirrors the local achievements.
/// </summary>
public interface AchievementsOnlineService
{
	bool IsConnected();

	bool HasOnlineAchievementsPanel();

	void ShowOnlineAchievementsPanel();

	/// <summary>
	/// Sends every locally unlocked achievement to the service.
	/// </summary>
	void SynchronizeAchievements(Achievements achievements);

	void UnlockAchievement(Achievements.AchievementType type);
}
