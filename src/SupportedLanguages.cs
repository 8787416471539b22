using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The language codes the game ships with, such as "en-US".
/// </summary>
public class SupportedLanguages:MonoBehaviour
{
	public List<string> languageCodes;

	public bool IsLanguageSupported(string languageCode)
	{
		return languageCodes.Contains(languageCode);
	}
}
