// A plain stand-in for the Unity engine, for running the scripts on .NET: scene loading. A scene is
// a builder that the host registers under a build index.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	/// Loads the scenes that the host registered.
	public class SceneManager
	{
		internal static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();

		/// Host: the builder that makes the scene's objects.
		public static void RegisterScene(int buildIndex, Action builder)
		{
			builders[buildIndex] = builder;
		}

		/// Destroys the current scene's objects and runs the scene's builder (inside a frame: at its end).
		public static void LoadScene(int sceneBuildIndex)
		{
			EngineLoop.LoadScene(sceneBuildIndex);
		}

		internal static void ResetState()
		{
			builders.Clear();
		}
	}
}
