/*
 * Shows one achievement's localized name and description and picks its unlocked or locked image.
 * Start builds the text keys from a base string plus the enum value plus one, so the first
 * achievement type uses suffix 1. UpdateState asks ApplicationModel whether the achievement is
 * unlocked and loads the matching sprite from Resources, named prefix + number + postfix.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class Achievement:MonoBehaviour
{
	public Achievements.AchievementType achievementType;
	public List<Localization> names;
	public Localization description;
	public string nameKeyBase;
	public string descriptionKeyBase;

	public string imageOnFileNamePrefix;
	public string imageOnFileNamePostfix;

	public string imageOffFileNamePrefix;
	public string imageOffFileNamePostfix;

	public Image image;

	private ApplicationModel applicationModel;

	private void Start()
	{
		int achievementNumber = (int)achievementType + 1;
		foreach(var name in names)
		{
			name.key = nameKeyBase + achievementNumber;
			name.UpdateText(LanguageManager.Instance);
		}

		description.key = descriptionKeyBase + achievementNumber;
		description.UpdateText(LanguageManager.Instance);

		applicationModel = FindObjectOfType<ApplicationModel>();
	}

	public void UpdateState()
	{
		// UpdateState can be called before Start has found the model, so it looks the model up
		// itself.
		if (applicationModel == null)
		{
			applicationModel = FindObjectOfType<ApplicationModel>();
		}

		int achievementNumber = (int)achievementType + 1;
		if (applicationModel.IsAchievementUnlocked(achievementType))
		{
			image.sprite = Resources.Load<Sprite>(imageOnFileNamePrefix + achievementNumber + imageOnFileNamePostfix);
		}
		else
		{
			image.sprite = Resources.Load<Sprite>(imageOffFileNamePrefix + achievementNumber + imageOffFileNamePostfix);
		}
	}
}
