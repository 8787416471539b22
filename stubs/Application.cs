// A plain stand-in for the Unity engine, for running the scripts on .NET: the application, the
// screen, time, saved preferences and the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// Paths, language and events of the running application.
	public class Application
	{
		public delegate void LowMemoryCallback();

		/// Raised by the host through RaiseLowMemory.
		public static event LowMemoryCallback lowMemory;

		/// GAME_DATA_PATH, else <working directory>/Game_Data.
		public static string dataPath
		{
			get { return PathSetting("GAME_DATA_PATH", "Game_Data"); }
		}

		/// GAME_PERSISTENT_DATA_PATH, else <working directory>/PersistentData; made if missing.
		public static string persistentDataPath
		{
			get
			{
				string path = PathSetting("GAME_PERSISTENT_DATA_PATH", "PersistentData");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// GAME_SYSTEM_LANGUAGE (a SystemLanguage name), else English.
		public static SystemLanguage systemLanguage
		{
			get
			{
				SystemLanguage language;
				string setting = Environment.GetEnvironmentVariable("GAME_SYSTEM_LANGUAGE");
				if (!string.IsNullOrEmpty(setting) && Enum.TryParse(setting, true, out language))
				{
					return language;
				}
				return SystemLanguage.English;
			}
		}

		/// Whether this runs on a phone or tablet system.
		public static bool isMobilePlatform
		{
			get { return OperatingSystem.IsAndroid() || OperatingSystem.IsIOS(); }
		}

		/// Prints the address.
		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL: " + url);
		}

		/// Host: tells the listeners of lowMemory.
		public static void RaiseLowMemory()
		{
			LowMemoryCallback handler = lowMemory;
			if (handler != null)
			{
				handler();
			}
		}

		private static string PathSetting(string variable, string folder)
		{
			string path = Environment.GetEnvironmentVariable(variable);
			if (string.IsNullOrEmpty(path))
			{
				path = Path.Combine(Directory.GetCurrentDirectory(), folder);
			}
			return path.Replace('\\', '/');
		}

		internal static void ResetState()
		{
			lowMemory = null;
		}
	}

	/// The screen (the program's window).
	public class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }
		public static ScreenOrientation orientation { get; set; }
		public static int sleepTimeout { get; set; }

		public static float dpi
		{
			get { return 96f; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}

		internal static void ResetState()
		{
			SetResolution(1280, 720, false);
			orientation = default(ScreenOrientation);
			sleepTimeout = 0;
		}
	}

	/// How the screen is turned.
	public enum ScreenOrientation
	{
		LandscapeLeft,
		LandscapeRight
	}

	/// Values of Screen.sleepTimeout.
	public class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	/// The operating system's language.
	public enum SystemLanguage
	{
		Chinese,
		Dutch,
		English,
		French,
		German,
		Italian,
		Japanese,
		Korean,
		Polish,
		Portuguese,
		Russian,
		Spanish,
		Turkish,
		Ukrainian,
		ChineseSimplified,
		ChineseTraditional
	}

	/// The frame clock.
	public class Time
	{
		/// The host's fixed step (EngineLoop.deltaTime).
		public static float deltaTime
		{
			get { return EngineLoop.deltaTime; }
		}
	}

	/// Preferences kept in <persistentDataPath>/PlayerPrefs.txt, written on every change.
	public class PlayerPrefs
	{
		private static Dictionary<string, object> values;
		private static string loadedFile;

		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is float ? (float)value : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value;
			Save();
		}

		public static void SetFloat(string key, float value)
		{
			Values[key] = value;
			Save();
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
			Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		/// Writes the file: one "type<TAB>key<TAB>value" a line (i, f or s; tabs, line breaks and
		/// backslashes escaped).
		private static void Save()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in Values)
			{
				string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
				string value = pair.Value is float
					? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture)
					: Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				text.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			File.WriteAllText(loadedFile, text.ToString());
		}

		/// The preferences of the current persistentDataPath, read from its file on first use.
		private static Dictionary<string, object> Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
				if (values == null || loadedFile != file)
				{
					values = new Dictionary<string, object>();
					loadedFile = file;
					if (File.Exists(file))
					{
						foreach (string line in File.ReadAllLines(file))
						{
							string[] parts = line.Split('\t');
							if (parts.Length != 3)
							{
								continue;
							}
							string key = Unescape(parts[1]);
							string value = Unescape(parts[2]);
							if (parts[0] == "i")
							{
								values[key] = int.Parse(value, CultureInfo.InvariantCulture);
							}
							else if (parts[0] == "f")
							{
								values[key] = float.Parse(value, CultureInfo.InvariantCulture);
							}
							else
							{
								values[key] = value;
							}
						}
					}
				}
				return values;
			}
		}

		private static string Escape(string text)
		{
			return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string text)
		{
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					i++;
					c = text[i] == 't' ? '\t' : text[i] == 'n' ? '\n' : text[i] == 'r' ? '\r' : text[i];
				}
				result.Append(c);
			}
			return result.ToString();
		}

		internal static void ResetCache()
		{
			values = null;
			loadedFile = null;
		}
	}

	/// The log, printed to standard output.
	public class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}

		public static void LogException(Exception exception)
		{
			Console.WriteLine(exception.ToString());
		}
	}
}
