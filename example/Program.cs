using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host: registers the scenes, loads scene 0 and runs frames from typed commands, one a line,
/// until the input ends.
/// </summary>
public static class Program
{
	public static void Main()
	{
		Scenes.Register();
		SceneManager.LoadScene(0);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				continue;
			}
			try
			{
				Run(words);
			}
			catch (Exception exception)
			{
				Console.WriteLine("! " + line + ": " + exception.Message);
			}
		}
	}

	/// <summary>
	/// Runs one command: frames N, click X Y [right], cell X Y, drag X1 Y1 X2 Y2, key K, button NAME,
	/// slider NAME V, show, lowmemory.
	/// </summary>
	public static void Run(string[] words)
	{
		switch (words[0])
		{
			case "frames":
				Frames(Int(words[1]));
				break;
			case "click":
				Click(new Vector3(Float(words[1]), Float(words[2]), 0), words.Length > 3 && words[3] == "right" ? 1 : 0);
				break;
			case "cell":
				Click(ScreenPrinter.CellToScreen(Int(words[1]), Int(words[2])));
				break;
			case "drag":
				Drag(new Vector3(Float(words[1]), Float(words[2]), 0), new Vector3(Float(words[3]), Float(words[4]), 0));
				break;
			case "key":
				KeyCode key = Enum.Parse<KeyCode>(words[1], true);
				Input.SetKey(key, true);
				Frames(1);
				Input.SetKey(key, false);
				Frames(1);
				break;
			case "button":
				FindButton(words[1]).onClick.Invoke();
				Frames(1);
				break;
			case "slider":
				FindSlider(words[1]).value = Float(words[2]);
				Frames(1);
				break;
			case "show":
				ScreenPrinter.Show();
				break;
			case "lowmemory":
				Application.RaiseLowMemory();
				Frames(1);
				break;
			default:
				Console.WriteLine("! unknown command: " + words[0]);
				break;
		}
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineLoop.RunFrame();
		}
	}

	/// <summary>
	/// Presses the mouse for one frame and releases it the next, at one screen point; button 1 is
	/// the right button.
	/// </summary>
	public static void Click(Vector3 screenPosition, int button = 0)
	{
		if (button == 0)
		{
			Drag(screenPosition, screenPosition);
			return;
		}
		Input.SetMousePosition(screenPosition);
		Input.SetMouseButton(button, true);
		Frames(1);
		Input.SetMouseButton(button, false);
		Frames(1);
	}

	public static void Drag(Vector3 from, Vector3 to)
	{
		Input.SetMousePosition(from);
		Frames(1);
		Input.SetMouseButton(0, true);
		Frames(1);
		if ((to - from).magnitude > 0)
		{
			// A few steps, so OnMouseDrag sees the movement as a player's drag.
			for (int i = 1; i <= 4; i++)
			{
				Input.SetMousePosition(from + (to - from) * (i / 4f));
				Frames(1);
			}
		}
		Input.SetMouseButton(0, false);
		Frames(1);
	}

	public static Button FindButton(string name)
	{
		foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
		{
			if (button.name == name && button.interactable && button.enabled)
			{
				return button;
			}
		}
		throw new ArgumentException("no active, interactable button " + name);
	}

	public static Slider FindSlider(string name)
	{
		foreach (Slider slider in UnityEngine.Object.FindObjectsOfType<Slider>())
		{
			if (slider.name == name)
			{
				return slider;
			}
		}
		throw new ArgumentException("no active slider " + name);
	}

	private static int Int(string text)
	{
		return int.Parse(text, CultureInfo.InvariantCulture);
	}

	private static float Float(string text)
	{
		return float.Parse(text, CultureInfo.InvariantCulture);
	}
}
