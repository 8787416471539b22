using SmartLocalization;
using UnityEngine;

/// <summary>
/// Speaks the text of the Localization on the same object: the voice clip is looked up by the
/// text's key in the current language.
/// </summary>
public class Voice:MonoBehaviour
{
	public void PlayVoice()
	{
		PlayVoiceByTextKey(GetComponent<Localization>().GetKey(), null);
	}

	/// <summary>
	/// Plays through the given model's voice source; with null, the model is looked up.
	/// </summary>
	public static void PlayVoiceByTextKey(string textKey, ApplicationModel applicationModel)
	{
		if (applicationModel == null)
		{
			applicationModel = FindObjectOfType<ApplicationModel>();
		}
		applicationModel.PlayVoice(LanguageManager.Instance.GetAudioClip(textKey));
	}
}
