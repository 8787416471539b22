/*
 * Chooses and stores the game language. Awake applies the code saved in PlayerPrefs under
 * LanguageCode; if none is saved, it maps the system language to a code and falls back to en-US
 * for unmapped or unsupported languages. That automatic choice is applied but not saved.
 * ChangeLanguage applies a code and saves it, so only explicit choices persist across launches.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;

public class LocalizationManager:MonoBehaviour
{
	private LanguageManager languageManager;
	private string selectedLanguageCode;
	public List<string> languageOrder;
	public SupportedLanguages supportedLanguages;

	void Awake()
	{
		// Runs in Awake so the code is set before LanguagePanelScript's Start reads it.
		languageManager = LanguageManager.Instance;

		selectedLanguageCode = PlayerPrefs.GetString("LanguageCode",string.Empty);
		if (selectedLanguageCode.Length == 0)
		{
			Debug.Log("System language = " + Application.systemLanguage);
			string newLanguageCode;
			if (Application.systemLanguage == SystemLanguage.Polish)
			{
				newLanguageCode = "pl-PL";
			}
			else if (Application.systemLanguage == SystemLanguage.German)
			{
				newLanguageCode = "de-DE";
			}
			else if (Application.systemLanguage == SystemLanguage.French)
			{
				newLanguageCode = "fr-FR";
			}
			else if (Application.systemLanguage == SystemLanguage.Spanish)
			{
				newLanguageCode = "es-ES";
			}
			else if (Application.systemLanguage == SystemLanguage.Portuguese)
			{
				newLanguageCode = "pt-BR";
			}
			else if (Application.systemLanguage == SystemLanguage.Italian)
			{
				newLanguageCode = "it-IT";
			}
			else if (Application.systemLanguage == SystemLanguage.Russian)
			{
				newLanguageCode = "ru-RU";
			}
			else if (Application.systemLanguage == SystemLanguage.Ukrainian)
			{
				newLanguageCode = "uk-UA";
			}
			else if (Application.systemLanguage == SystemLanguage.Turkish)
			{
				newLanguageCode = "tr-TR";
			}
			else if (Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.ChineseTraditional)
			{
				// All three Chinese variants map to the same code.
				newLanguageCode = "zh-CN";
			}
			else if (Application.systemLanguage == SystemLanguage.Japanese)
			{
				newLanguageCode = "ja-JP";
			}
			else if (Application.systemLanguage == SystemLanguage.Korean)
			{
				newLanguageCode = "ko-KR";
			}
			else if (Application.systemLanguage == SystemLanguage.Dutch)
			{
				newLanguageCode = "nl-NL";
			}
			else
			{
				newLanguageCode = "en-US";
			}

			// The support check is skipped when no SupportedLanguages object is assigned, and the
			// mapped code is then used as it is.
			if(supportedLanguages && !supportedLanguages.IsLanguageSupported(newLanguageCode))
			{
				newLanguageCode = "en-US";
			}

			languageManager.ChangeLanguage(newLanguageCode);
			selectedLanguageCode = newLanguageCode;
		}
		else
		{
			// A saved code is applied without the support check.
			languageManager.ChangeLanguage(selectedLanguageCode);
		}
	}

	public string GetSelectedLanguageCode()
	{
		return selectedLanguageCode;
	}

	/// <summary>
	/// Returns the current code's index in languageOrder, or -1 if it is not listed.
	/// </summary>
	public int GetSelectedLanguageNumber()
	{
		for(int i=0;i<languageOrder.Count;i++)
		{
			if (languageOrder[i] == selectedLanguageCode)
				return i;
		}
		return (-1);
	}

	public void ChangeLanguage(string languageCode)
	{
		selectedLanguageCode = languageCode;
		languageManager.ChangeLanguage(languageCode);
		PlayerPrefs.SetString("LanguageCode", languageCode);
	}
}
