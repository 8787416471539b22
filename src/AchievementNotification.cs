using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;

/// <summary>
/// Shows a panel with the name and description of each newly unlocked achievement for showTime
/// seconds. Achievements unlocked while one is shown wait their turn.
/// </summary>
public class AchievementNotification:MonoBehaviour
{
	public GameObject panel;
	public Localization nameText;
	public Localization descriptionText;
	public string nameKeyBase;
	public string descriptionKeyBase;
	public float showTime = 3f;
	private Queue<Achievements.AchievementType> waiting = new Queue<Achievements.AchievementType>();
	private float timeLeft;

	public void OnUnlockedAchievement(Achievements.AchievementType type)
	{
		waiting.Enqueue(type);
	}

	void Update()
	{
		if (timeLeft > 0)
		{
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0)
			{
				panel.SetActive(false);
			}
		}
		else if (waiting.Count > 0)
		{
			Show(waiting.Dequeue());
		}
	}

	/// <summary>
	/// Keys are numbered from 1 as in Achievement: GOOD_START uses nameKeyBase + 1.
	/// </summary>
	private void Show(Achievements.AchievementType type)
	{
		int achievementNumber = (int)type + 1;
		nameText.key = nameKeyBase + achievementNumber;
		nameText.UpdateText(LanguageManager.Instance);
		descriptionText.key = descriptionKeyBase + achievementNumber;
		descriptionText.UpdateText(LanguageManager.Instance);
		panel.SetActive(true);
		timeLeft = showTime;
	}
}
