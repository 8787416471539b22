/*
 * Puts the localized text for a key onto the Text, TextMesh or MachineWriter on the same object,
 * and refreshes it whenever the language changes. Awake finds these targets, Start fills in the
 * text and subscribes to LanguageManager, and OnDestroy unsubscribes.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class Localization:MonoBehaviour
{
	public string key;
	public string [] values = null;
	private Text uiText;
	private TextMesh textMesh;
	private MachineWriter machineWriter;

	public void Awake()
	{
		uiText = GetComponent<Text>();
		textMesh = GetComponent<TextMesh>();
		machineWriter = GetComponent<MachineWriter>();
	}

	private void Start()
	{
		LanguageManager languageManager = LanguageManager.Instance;
		UpdateText(languageManager);
		languageManager.OnChangeLanguage += UpdateText;
	}

	private void OnDestroy()
	{
		if(LanguageManager.HasInstance)
			LanguageManager.Instance.OnChangeLanguage -= UpdateText;
	}

	public string GetKey()
	{
		return key;
	}

	public void UpdateText(LanguageManager languageManager)
	{
		string text;
		if (key == null || key.Length == 0)
		{
			text = string.Empty;
		}
		else
		{
			text = languageManager.GetTextValue(key);
			if(text == null)
			{
				Debug.LogError("Localization key not found. Key = " + key);
				return;
			}

			if(values != null)
			{
				for(int i=0;i<values.Length;i++)
				{
					// Placeholders are numbered from 1, so values[0] replaces {1}: "{1} of {2}"
					// with values a and b becomes "a of b".
					string searchValue = "{" + (i+1) + "}";
					text = text.Replace(searchValue,values[i]);
				}
			}
		}

		// Only one target is written, checked in the order MachineWriter, TextMesh, Text.
		if (machineWriter)
		{
			machineWriter.SetText(text);
		}
		else if (textMesh)
		{
			textMesh.text = text;
		} 
		else if (uiText)
		{
			uiText.text = text;
		}
	}
}
