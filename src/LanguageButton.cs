/*
 * Represents one language choice: it reports clicks to LanguagePanelScript and shows its on or off
 * image as the panel selects it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageButton:MonoBehaviour
{
	public LanguagePanelScript languages;
	public string languageCode;
	public Image offImage;
	public Image onImage;
	private bool selected;

	public void SetSelected(bool on)
	{
		selected = on;
		if (on)
		{
			offImage.gameObject.SetActive(false);
			onImage.gameObject.SetActive(true);
		}
		else
		{
			offImage.gameObject.SetActive(true);
			onImage.gameObject.SetActive(false);
		}
	}

	public void OnClicked()
	{
		languages.LanguageButtonClicked(this);
	}
}
