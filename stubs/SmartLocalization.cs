// A plain stand-in for the localization library: a language manager that reads
// Resources/Languages/<code>.txt, one KEY=text a line ("\n" in the text is a line break).
using System.Collections.Generic;
using UnityEngine;

namespace SmartLocalization
{
	/// Called after a language has been loaded.
	public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

	/// Holds the texts of the loaded language.
	public class LanguageManager : MonoBehaviour
	{
		private static LanguageManager instance;

		private Dictionary<string, string> texts = new Dictionary<string, string>();

		/// Called after each ChangeLanguage.
		public ChangeLanguageEventHandler OnChangeLanguage;

		/// The manager, created on first use on its own object that survives scene loads.
		public static LanguageManager Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject managerObject = new GameObject("LanguageManager");
					DontDestroyOnLoad(managerObject);
					instance = managerObject.AddComponent<LanguageManager>();
				}
				return instance;
			}
		}

		/// Whether the manager exists (it is not created by asking).
		public static bool HasInstance
		{
			get { return instance != null; }
		}

		/// Loads the texts of Languages/<languageCode> and tells the listeners.
		public void ChangeLanguage(string languageCode)
		{
			TextAsset asset = Resources.Load<TextAsset>("Languages/" + languageCode);
			if (asset == null)
			{
				Debug.LogError("LanguageManager: no language file for " + languageCode);
				return;
			}
			Dictionary<string, string> loaded = new Dictionary<string, string>();
			foreach (string rawLine in asset.text.Split('\n'))
			{
				string line = rawLine.TrimEnd('\r');
				int separator = line.IndexOf('=');
				if (separator <= 0)
				{
					continue;
				}
				loaded[line.Substring(0, separator)] = line.Substring(separator + 1).Replace("\\n", "\n");
			}
			texts = loaded;
			if (OnChangeLanguage != null)
			{
				OnChangeLanguage(this);
			}
		}

		/// The text of a key in the loaded language, or null if it has none.
		public string GetTextValue(string key)
		{
			string text;
			return texts.TryGetValue(key, out text) ? text : null;
		}

		/// The key's voice clip (a blank clip named after the key).
		public AudioClip GetAudioClip(string key)
		{
			AudioClip clip = new AudioClip();
			clip.name = key;
			return clip;
		}
	}
}
