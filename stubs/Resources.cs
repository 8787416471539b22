// A plain stand-in for the Unity engine, for running the scripts on .NET: assets loaded by path.
// Text assets come from the Resources folder beside the program, prefabs from the host, and sprites
// and audio clips are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// Loads assets by path (without extension).
	public class Resources
	{
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
		private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		private static Dictionary<string, string> textFiles;

		/// Host: takes the hierarchy out of the scene as the asset at the path.
		public static void RegisterPrefab(string path, GameObject prefab)
		{
			EngineLoop.MakeAsset(prefab);
			prefabs[Normalize(path)] = prefab;
		}

		/// A registered prefab, else the text asset at the path, else null.
		public static Object Load(string path)
		{
			path = Normalize(path);
			GameObject prefab;
			if (prefabs.TryGetValue(path, out prefab))
			{
				return prefab;
			}
			return LoadTextAsset(path);
		}

		public static T Load<T>(string path) where T : Object
		{
			path = Normalize(path);
			Type type = typeof(T);
			if (type == typeof(Sprite) || type == typeof(AudioClip))
			{
				Object placeholder;
				string key = type.Name + ":" + path;
				if (!loaded.TryGetValue(key, out placeholder))
				{
					placeholder = (Object)Activator.CreateInstance(type, true);
					placeholder.name = path;
					loaded[key] = placeholder;
				}
				return (T)placeholder;
			}
			return Load(path) as T;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return new ResourceRequest(Load<T>(path));
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}

		private static string Normalize(string path)
		{
			return path.Replace('\\', '/');
		}

		/// The file Resources/<path>.<any extension> beside the program.
		private static TextAsset LoadTextAsset(string path)
		{
			Object asset;
			string key = "TextAsset:" + path;
			if (loaded.TryGetValue(key, out asset))
			{
				return (TextAsset)asset;
			}
			string file;
			if (!TextFiles().TryGetValue(path, out file))
			{
				return null;
			}
			TextAsset textAsset = new TextAsset(File.ReadAllText(file));
			textAsset.name = Path.GetFileNameWithoutExtension(file);
			loaded[key] = textAsset;
			return textAsset;
		}

		/// Every file under Resources/, by its path without extension.
		private static Dictionary<string, string> TextFiles()
		{
			if (textFiles == null)
			{
				textFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				string root = Path.Combine(AppContext.BaseDirectory, "Resources");
				if (Directory.Exists(root))
				{
					List<string> files = new List<string>(Directory.GetFiles(root, "*", SearchOption.AllDirectories));
					files.Sort(StringComparer.Ordinal);
					foreach (string file in files)
					{
						string relative = Path.GetRelativePath(root, file).Replace('\\', '/');
						int dot = relative.LastIndexOf('.');
						if (dot > relative.LastIndexOf('/'))
						{
							relative = relative.Substring(0, dot);
						}
						if (!textFiles.ContainsKey(relative))
						{
							textFiles[relative] = file;
						}
					}
				}
			}
			return textFiles;
		}

		internal static void ResetState()
		{
			prefabs.Clear();
			loaded.Clear();
			textFiles = null;
		}
	}

	/// A text file asset.
	public class TextAsset : Object
	{
		private readonly string content;

		public TextAsset(string text)
		{
			content = text;
		}

		public string text
		{
			get { return content; }
		}

		public override string ToString()
		{
			return content;
		}
	}

	/// An operation of the engine; here always done.
	public class AsyncOperation
	{
		internal AsyncOperation()
		{
		}

		public bool isDone
		{
			get { return true; }
		}
	}

	/// A load by LoadAsync; done at once.
	public class ResourceRequest : AsyncOperation
	{
		private readonly Object loadedAsset;

		internal ResourceRequest(Object asset)
		{
			loadedAsset = asset;
		}

		public Object asset
		{
			get { return loadedAsset; }
		}
	}
}
