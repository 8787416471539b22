/*
 * Highlights the button whose code matches LocalizationManager's current language. When a
 * different button is clicked, it moves the highlight and asks the manager to switch language.
 */
using UnityEngine;

public class LanguagePanelScript:MonoBehaviour
{
	public LocalizationManager localizationManager;
	public LanguageButton[] languageButtons;
	private int selectedLanguage = -1;

	public void Start()
	{
		string selectedLanguageCode = localizationManager.GetSelectedLanguageCode();

		// If no code matches, no button is remembered or shown as selected.
		for(int i=0;i<languageButtons.Length;i++)
		{
			if (languageButtons[i].languageCode == selectedLanguageCode)
			{
				languageButtons[i].SetSelected(true);
				selectedLanguage = i;
			}
			else
			{
				languageButtons[i].SetSelected(false);
			}
		}
	}

	public void LanguageButtonClicked(LanguageButton button)
	{
		int selectedButton;
		for(selectedButton=0;selectedButton<languageButtons.Length;selectedButton++)
		{
			if (languageButtons[selectedButton] == button)
				break;
		}

		// A click on the button that is already selected changes nothing.
		if (selectedButton != selectedLanguage)
		{
			// This is skipped while selectedLanguage is still -1 because Start found no matching
			// button.
			if (selectedLanguage >= 0)
				languageButtons[selectedLanguage].SetSelected(false);
			selectedLanguage = selectedButton;
			languageButtons[selectedLanguage].SetSelected(true);

			localizationManager.ChangeLanguage(languageButtons[selectedLanguage].languageCode);
		}
	}
}
