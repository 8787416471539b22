using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Prints the screen as text: the texts of the active panels, the buttons that can be clicked, the
/// labels drawn by OnGUI and, in a game, the board with its toolbar and the key count.
/// </summary>
public static class ScreenPrinter
{
	private static bool legendPrinted;

	public static void Show()
	{
		Console.WriteLine("=== screen, frame " + EngineLoop.frameCount + ", " + Screen.width + "x" + Screen.height + (Screen.fullScreen ? " full screen" : " window") + " ===");
		PrintTexts();
		List<string> buttons = UnityEngine.Object.FindObjectsOfType<Button>()
			.Where(button => button.interactable && button.enabled && IsShown(button.transform))
			.Select(button => button.name).ToList();
		Console.WriteLine("buttons: " + string.Join(" ", buttons));
		foreach (Slider slider in UnityEngine.Object.FindObjectsOfType<Slider>())
		{
			Console.WriteLine("slider " + slider.name + ": " + slider.value.ToString("0.00"));
		}
		foreach (string label in GUILayout.frameLabels)
		{
			Console.WriteLine("label: " + label);
		}
		// Unlock animations started since the last look (a segment's in a game, a stage's in the menu).
		foreach (Animator animator in UnityEngine.Object.FindObjectsOfType<Animator>())
		{
			if (animator.GetTrigger("show"))
			{
				Console.WriteLine("animation: " + animator.name);
			}
		}
		PrintBoard();
	}

	/// <summary>
	/// Texts grouped by panel: the first two levels under the canvas root.
	/// </summary>
	private static void PrintTexts()
	{
		var texts = new List<KeyValuePair<string, string>>();
		foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
		{
			if (text.text.Length > 0 && IsShown(text.transform))
			{
				texts.Add(new KeyValuePair<string, string>(PanelOf(text.transform), text.name + ": " + text.text.Replace("\n", " / ")));
			}
		}
		foreach (TextMesh text in UnityEngine.Object.FindObjectsOfType<TextMesh>())
		{
			if (!string.IsNullOrEmpty(text.text) && IsShown(text.transform) && !OnBoard(text.transform))
			{
				texts.Add(new KeyValuePair<string, string>(PanelOf(text.transform), text.name + ": " + text.text.Replace("\n", " / ")));
			}
		}
		// Pictures loaded at run time (the loading scene's splashes), with their fade.
		foreach (Image image in UnityEngine.Object.FindObjectsOfType<Image>())
		{
			Texture picture = image.material ? image.material.mainTexture : null;
			if (picture && IsShown(image.transform))
			{
				texts.Add(new KeyValuePair<string, string>(PanelOf(image.transform), image.name + ": picture " + picture.width + "x" + picture.height + ", alpha " + image.color.a.ToString("0.00")));
			}
			// Sprites set at run time (an achievement's on or off picture), by name.
			if (image.sprite && IsShown(image.transform))
			{
				texts.Add(new KeyValuePair<string, string>(PanelOf(image.transform), image.name + ": picture " + image.sprite.name));
			}
		}
		foreach (var panel in texts.GroupBy(text => text.Key))
		{
			Console.WriteLine("[" + panel.Key + "]");
			foreach (var text in panel)
			{
				Console.WriteLine("  " + text.Value);
			}
		}
	}

	/// <summary>
	/// Counters and key icons of the board and the toolbar are shown by the board's lines.
	/// </summary>
	private static bool OnBoard(Transform transform)
	{
		for (Transform t = transform; t != null; t = t.parent)
		{
			if (t.GetComponent<BoardPiece>() || t.GetComponent<ToolbarScript>())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Hidden by scale (ShowHideUIWithScaleAnimation) counts as not shown, and so does what lies in a
	/// game panel whose Animator was told "visible" false (its hide animation has played).
	/// </summary>
	private static bool IsShown(Transform transform)
	{
		if (!transform.gameObject.activeInHierarchy || transform.lossyScale.x == 0)
		{
			return false;
		}
		for (Transform t = transform; t != null; t = t.parent)
		{
			Animator panel = t.GetComponent<Animator>();
			if (panel && InGameCanvas(t.parent) && !panel.GetBool("visible"))
			{
				return false;
			}
		}
		return true;
	}

	private static bool InGameCanvas(Transform transform)
	{
		for (Transform t = transform; t != null; t = t.parent)
		{
			if (t.GetComponent<GameCanvas>())
			{
				return true;
			}
		}
		return false;
	}

	private static string PanelOf(Transform transform)
	{
		List<string> names = new List<string>();
		for (Transform t = transform.parent; t != null; t = t.parent)
		{
			names.Insert(0, t.name);
		}
		if (names.Count > 0 && names[0] == "Canvas")
		{
			names.RemoveAt(0);
		}
		return names.Count == 0 ? transform.name : string.Join("/", names.Take(2));
	}

	private static void PrintBoard()
	{
		Board board = UnityEngine.Object.FindObjectOfType<Board>();
		if (!board || board.IsLevelDestroyed() || board.GetCellsCountX() == 0 || board.GetCellsCountY() == 0)
		{
			return;
		}
		if (!legendPrinted)
		{
			Console.WriteLine("legend: left the pieces as in a level file (. empty, _ hole, # blocker, 8 6 2 4 gate up right down left,");
			Console.WriteLine("  * mine, $ star, @ stay-aliver, A-N fixed and a-n movable detonators); right the light (+ lit, - dark)");
			legendPrinted = true;
		}
		Vector3 corner = CellToScreen(0, 0);
		Console.WriteLine("board " + board.GetCellsCountX() + "x" + board.GetCellsCountY() + " (cell 0 0 at screen " + Mathf.RoundToInt(corner.x) + "," + Mathf.RoundToInt(corner.y) + "):");
		int waiting = 0;
		for (int y = 0; y < board.GetCellsCountY(); y++)
		{
			string pieces = "";
			string light = "";
			for (int x = 0; x < board.GetCellsCountX(); x++)
			{
				BoardPiece main = board.GetBoardPiece(Board.BOARD_LAYER_MAIN, x, y);
				BoardPiece floor = board.GetBoardPiece(Board.BOARD_LAYER_FLOOR, x, y);
				pieces += PieceChar(main, floor);
				BoardPiece lightPiece = main ? main : floor;
				light += lightPiece ? (lightPiece.IsLighten() ? '+' : '-') : ' ';
				waiting += (main && main.IsAnimationWaiting()) || (floor && floor.IsAnimationWaiting()) ? 1 : 0;
			}
			Console.WriteLine("  " + pieces + "   " + light);
		}
		if (waiting > 0)
		{
			// The staggered light animation: cells whose glow is still to come.
			Console.WriteLine("light spreading: " + waiting + " cells still to glow");
		}
		ToolbarScript toolbar = board.GetToolbar();
		string counts = "";
		for (int type = 0; type < 8; type++)
		{
			counts += " " + KeyIconScript.TOOLBAR_KEYS[type] + ":" + (DetonatorType)type + "=" + toolbar.GetDetonatorsCount(type);
			if (toolbar.GetDetonatorsCount(type) > 0)
			{
				// The screen point of the stack, for drag.
				Vector3 slot = Camera.main.WorldToScreenPoint(toolbar.GetSlotPosition((DetonatorType)type));
				counts += "@" + Mathf.RoundToInt(slot.x) + "," + Mathf.RoundToInt(slot.y);
			}
		}
		Console.WriteLine("toolbar:" + counts);
		foreach (DetonatorScript detonator in UnityEngine.Object.FindObjectsOfType<DetonatorScript>())
		{
			if (detonator.IsBlinking())
			{
				Console.WriteLine("selected: " + detonator.GetDetonatorType()
					+ (detonator.GetParent() is Board ? " at " + detonator.GetPosOnGridX() + " " + detonator.GetPosOnGridY() : " in the toolbar"));
			}
			else if (detonator.GetParent() is Board && detonator.GetPosOnGridX() < 0)
			{
				// The hint: a board detonator outside the grid, over the cell it suggests.
				Vector3 screen = Camera.main.WorldToScreenPoint(detonator.transform.position);
				Vector3 step = CellToScreen(1, 1) - corner;
				Console.WriteLine("hint: " + detonator.GetDetonatorType() + " at " + Mathf.RoundToInt((screen.x - corner.x) / step.x) + " " + Mathf.RoundToInt((screen.y - corner.y) / step.y));
			}
		}
		PrintTutorialCircles(board, toolbar);
		ApplicationModel model = UnityEngine.Object.FindObjectOfType<ApplicationModel>();
		Console.WriteLine("keys: " + model.GetPlayerProgress().GetKeysCount());
	}

	/// <summary>
	/// While the tutorial's curtains are on: the board cells and toolbar stacks its circles light.
	/// </summary>
	private static void PrintTutorialCircles(Board board, ToolbarScript toolbar)
	{
		ScreenCircleScript circles = board.game.GetCamera().GetComponent<ScreenCircleScript>();
		if (!circles.enabled || circles.desiredEffectFactor == 0)
		{
			return;
		}
		List<string> targets = new List<string>();
		for (int i = 0; i < circles.circlesCount; i++)
		{
			Vector3 point = new Vector3(circles.circlePositions[i].x, circles.circlePositions[i].y, 0);
			string nearest = "?";
			float best = float.MaxValue;
			for (int y = 0; y < board.GetCellsCountY(); y++)
			{
				for (int x = 0; x < board.GetCellsCountX(); x++)
				{
					float distance = (point - CellToScreen(x, y)).magnitude;
					if (distance < best)
					{
						best = distance;
						nearest = "cell " + x + " " + y;
					}
				}
			}
			for (int type = 0; type < 8; type++)
			{
				if (toolbar.GetDetonatorsCount(type) == 0)
				{
					continue;
				}
				Vector3 slot = Camera.main.WorldToScreenPoint(toolbar.GetSlotPosition((DetonatorType)type));
				float distance = (point - new Vector3(slot.x, slot.y, 0)).magnitude;
				if (distance < best)
				{
					best = distance;
					nearest = "toolbar " + KeyIconScript.TOOLBAR_KEYS[type];
				}
			}
			// A circle left on an emptied toolbar stack points at no cell.
			targets.Add(best < (CellToScreen(1, 0).x - CellToScreen(0, 0).x) / 2 ? nearest : "screen " + Mathf.RoundToInt(point.x) + "," + Mathf.RoundToInt(point.y));
		}
		Console.WriteLine("curtains on, circles: " + (targets.Count == 0 ? "none" : string.Join(", ", targets)));
	}

	/// <summary>
	/// A cell's letter as in a level file (the legend's).
	/// </summary>
	public static char PieceChar(BoardPiece main, BoardPiece floor)
	{
		if (!main)
		{
			return floor ? '.' : '_';
		}
		if (main is DetonatorScript detonator)
		{
			char letter = (char)detonator.GetCharSignatureForMovableDetonator();
			return letter == 0 ? '?' : detonator.IsMovable() ? letter : char.ToUpperInvariant(letter);
		}
		if (main is GateScript gate)
		{
			return "?8624"[(int)gate.GetGateDirection()];
		}
		switch (main.GetBoardPieceType())
		{
			case BoardPieceType.Mine:
				return '*';
			case BoardPieceType.Star:
				return '$';
			case BoardPieceType.StayAliver:
				return '@';
			case BoardPieceType.Blocker:
				return '#';
			default:
				return '?';
		}
	}

	/// <summary>
	/// The screen point of a board cell's centre, as the main camera shows it.
	/// </summary>
	public static Vector3 CellToScreen(int x, int y)
	{
		Board board = UnityEngine.Object.FindObjectOfType<Board>();
		Vector3 screen = Camera.main.WorldToScreenPoint(board.GetPiecePosition(x, y));
		return new Vector3(screen.x, screen.y, 0);
	}
}
