using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example host does, on a fresh engine and an empty save folder, and
/// drives it with the host's typed commands.
/// </summary>
public static class TestGame
{
	public static string saveFolder;

	/// <summary>
	/// A first start (no saves): scene 0, then the main scene with its menu.
	/// </summary>
	public static void Start(bool keepSaves = false)
	{
		Console.SetOut(TextWriter.Null);
		if (!keepSaves)
		{
			saveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(saveFolder);
		}
		Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", saveFolder);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(saveFolder, "Game_Data"));
		EngineLoop.Reset();
		Scenes.Register();
		SceneManager.LoadScene(0);
		Program.Frames(120);
	}

	/// <summary>
	/// Runs host commands, one a line, as typed at the example host; no script may throw.
	/// </summary>
	public static void Run(params string[] commands)
	{
		foreach (string command in commands)
		{
			Program.Run(command.Split(' ', StringSplitOptions.RemoveEmptyEntries));
		}
		Assert.Empty(EngineLoop.exceptions);
	}

	public static T Find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// <summary>
	/// From the main menu to the level screen of a stage, then into one of its levels.
	/// </summary>
	public static void OpenLevel(int stage, int level)
	{
		Run("button PlayButton", "frames 120", "button Stage" + stage + "Button", "frames 120",
			"button Level" + level + "Button", "frames 300");
	}
}
