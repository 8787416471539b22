using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Playing a level from the menu: loading, moves, light, winning and the game panel's buttons, on
/// small levels of the tests' own making put in place of the first level of stage 1.
/// </summary>
public class PlayTests : IDisposable
{
	private static readonly int[] NoToolbar = new int[8];
	private static readonly string LevelsFolder = Path.Combine(AppContext.BaseDirectory, "Resources", "Levels");

	/// <summary>
	/// The level files a test wrote go when it ends.
	/// </summary>
	public void Dispose()
	{
		foreach (string file in Directory.GetFiles(LevelsFolder, "test_*.txt"))
		{
			File.Delete(file);
		}
	}

	/// <summary>
	/// Starts the game with an own level in place of level 1 of stage 1, and opens it from the menu.
	/// </summary>
	private static Board Play(string name, string[] rows, int startX, int startY, int[] toolbar, string[] hints = null, string extra = "")
	{
		Write(name, rows, startX, startY, toolbar, hints, extra);
		TestGame.OpenLevel(1, 1);
		return TestGame.Find<Board>();
	}

	/// <summary>
	/// Writes a level file (start field 1-based in the file, given 0-based here) beside the
	/// program's other levels, then starts the game with it as level 1 of stage 1.
	/// </summary>
	private static void Write(string name, string[] rows, int startX, int startY, int[] toolbar, string[] hints, string extra)
	{
		hints = hints ?? rows.Select(row => new string('.', row.Length)).ToArray();
		string text = "LEVEL\n" + name + "\n" + rows[0].Length + "\n" + rows.Length + "\n1 " + (startX + 1) + " " + (startY + 1) + "\n"
			+ string.Join("\n", rows) + "\n" + string.Join("\n", toolbar) + "\n" + string.Join("\n", hints) + "\n" + extra;
		File.WriteAllText(Path.Combine(LevelsFolder, "test_" + name + ".txt"), text);
		TestGame.Start();
		TestGame.Find<ApplicationModel>().GetLevelDataOfCurrentStage(1).levelName = "test_" + name;
	}

	private static int[] Toolbar(int cross = 0, int star = 0, int circle = 0, int arrow = 0, int mirrorCross = 0)
	{
		return new[] { cross, star, circle, arrow, mirrorCross, 0, 0, 0 };
	}

	/// <summary>
	/// The board as `show` prints it: one letter a cell (level letters, arrows with their
	/// direction), then the light (+ lit, - dark), then the toolbar counts.
	/// </summary>
	private static string State(Board board)
	{
		string pieces = "", light = "";
		for (int y = 0; y < board.GetCellsCountY(); y++)
		{
			for (int x = 0; x < board.GetCellsCountX(); x++)
			{
				BoardPiece main = board.GetBoardPiece(Board.BOARD_LAYER_MAIN, x, y);
				BoardPiece floor = board.GetBoardPiece(Board.BOARD_LAYER_FLOOR, x, y);
				pieces += ScreenPrinter.PieceChar(main, floor);
				light += (main ? main : floor) is BoardPiece p ? (p.IsLighten() ? '+' : '-') : '_';
			}
			pieces += "/";
			light += "/";
		}
		return pieces + " " + light + " " + string.Join("", Enumerable.Range(0, 8).Select(type => board.GetToolbar().GetDetonatorsCount(type)));
	}

	private static string Light(Board board)
	{
		return State(board).Split(' ')[1];
	}

	private static Vector3 Screen(Vector3 world)
	{
		Vector3 screen = Camera.main.WorldToScreenPoint(world);
		return new Vector3(screen.x, screen.y, 0);
	}

	private static Vector3 Slot(Board board, DetonatorType type)
	{
		return Screen(board.GetToolbar().GetSlotPosition(type));
	}

	private static void Drag(Vector3 from, Vector3 to)
	{
		Program.Drag(from, to);
		TestGame.Run("frames 30");
	}

	[Fact]
	public void LoadingTurnsATallLevelToTheWideScreenAndBuildsIt()
	{
		Write("tall", new[] { "H8.", "...", ".#.", "...", "*.@" }, 0, 0, Toolbar(cross: 2, star: 1), null, "");
		TestGame.Run("button PlayButton", "frames 120", "button Stage1Button", "frames 120", "button Level1Button");
		Board board = null;
		for (int i = 0; i < 600 && !(board && board.GetCellsCountX() > 0); i++)
		{
			TestGame.Run("frames 1");
			board = TestGame.Find<Board>();
		}
		TestGame.Run("frames 2");
		// The building animation: the floor grows first, the pieces on it after.
		Assert.False(board.IsBuildingEffectComplete());
		Assert.Equal(0f, board.GetBoardPiece(Board.BOARD_LAYER_MAIN, 0, 0).transform.localScale.x);
		TestGame.Run("frames 120");
		Assert.True(board.IsBuildingEffectComplete());
		Assert.Equal(1f, board.GetBoardPiece(Board.BOARD_LAYER_MAIN, 0, 0).transform.localScale.x, 3);

		// Turned a quarter clockwise, with the fixed arrow and the gate turned with it.
		Assert.Equal("*...I/..#.6/@..../ ----+/-----/-----/ 21000000", State(board));
		Assert.Equal(Directions.Right, ((GateScript)board.GetBoardPiece(Board.BOARD_LAYER_MAIN, 4, 1)).GetGateDirection());
		// The camera shows every cell and the toolbar.
		foreach (Vector3 point in new[] { ScreenPrinter.CellToScreen(0, 0), ScreenPrinter.CellToScreen(4, 2), Slot(board, DetonatorType.StarDetonator) })
		{
			Assert.InRange(point.x, 0, 1280);
			Assert.InRange(point.y, 0, 720);
		}
		GameCanvas canvas = TestGame.Find<GameCanvas>();
		Assert.Equal("1. tall", canvas.levelName.text.text);
		Assert.Equal("Stage 1, level 1", canvas.stageText.text);
	}

	[Fact]
	public void MovesByKeysClicksAndDrags()
	{
		Board board = Play("moves", new[] { "....*", ".....", "N.n.i" }, 0, 1, Toolbar(cross: 2, star: 1));
		// A key selects a toolbar stack, a click puts it down.
		TestGame.Run("key Q", "cell 0 1");
		Assert.StartsWith("....*/n..../N.n.i/", State(board));
		// A click on a toolbar stack selects it too; a drag puts one on an empty cell.
		Program.Click(Slot(board, DetonatorType.CrossDetonator));
		TestGame.Run("cell 1 0");
		Drag(Slot(board, DetonatorType.StarDetonator), ScreenPrinter.CellToScreen(0, 0));
		Assert.StartsWith("ln..*/n..../N.n.i/", State(board));
		// A board detonator selected, then another cell clicked: it moves.
		TestGame.Run("cell 2 2", "cell 2 1");
		Assert.StartsWith("ln..*/n.n../N...i/", State(board));
		// Dragged on the board, onto an empty cell and onto another detonator (they swap).
		Drag(ScreenPrinter.CellToScreen(2, 1), ScreenPrinter.CellToScreen(3, 1));
		Drag(ScreenPrinter.CellToScreen(3, 1), ScreenPrinter.CellToScreen(0, 0));
		Assert.StartsWith("nn..*/n..l./N...i/", State(board));
		// Taken back to the toolbar: by a toolbar click, by X, by the right button.
		TestGame.Run("cell 3 1");
		Program.Click(Slot(board, DetonatorType.CrossDetonator));
		TestGame.Run("cell 1 0", "key X");
		TestGame.Run("cell 0 0", "click 10 10 right");
		Assert.StartsWith("....*/n..../N...i/", State(board));
		Assert.EndsWith(" 21000000", State(board));
		// A toolbar detonator dragged onto a board one takes its place; that one goes back.
		Drag(Slot(board, DetonatorType.StarDetonator), ScreenPrinter.CellToScreen(0, 1));
		Assert.StartsWith("....*/l..../N...i/", State(board));
		Assert.EndsWith(" 30000000", State(board));
		// An arrow turned by its rotate marker.
		DetonatorScript arrow = (DetonatorScript)board.GetBoardPiece(Board.BOARD_LAYER_MAIN, 4, 2);
		TestGame.Run("cell 4 2");
		Program.Click(Screen(arrow.upRotateMarkerOnPC.transform.position));
		Assert.Equal(Directions.Up, arrow.GetDetonatorDirection());
		Assert.False(arrow.IsBlinking());
		// The fixed detonator can neither be selected nor dragged.
		TestGame.Run("cell 0 2", "cell 1 2");
		Drag(ScreenPrinter.CellToScreen(0, 2), ScreenPrinter.CellToScreen(1, 2));
		Assert.StartsWith("....*/l..../N...h/", State(board));
	}

	[Fact]
	public void EveryMoveRelightsTheBoardStaggeredAndADoubleClickSkipsTheAnimation()
	{
		Board board = Play("light", new[] { ".....", ".....", "....*" }, 0, 1, Toolbar(arrow: 1));
		TestGame.Run("key R", "cell 0 1");
		Assert.Equal("+----/+----/-----/", Light(board));
		DetonatorScript arrow = (DetonatorScript)board.GetBoardPiece(Board.BOARD_LAYER_MAIN, 0, 1);
		Program.Click(Screen(arrow.rightRotateMarkerOnPC.transform.position));
		Assert.Equal("-----/+++++/-----/", Light(board));
		// The light runs along the beam: the far cells glow later than the near ones.
		TestGame.Run("frames 8");
		Assert.False(board.GetBoardPiece(Board.BOARD_LAYER_FLOOR, 1, 1).IsAnimationWaiting());
		Assert.True(board.GetBoardPiece(Board.BOARD_LAYER_FLOOR, 4, 1).IsAnimationWaiting());
		// A double click on the empty screen makes every cell glow at once.
		TestGame.Run("click 1200 700", "click 1200 700");
		Assert.False(board.GetBoardPiece(Board.BOARD_LAYER_FLOOR, 4, 1).IsAnimationWaiting());
		// Taking the arrow off lights the board again from its starting field alone.
		TestGame.Run("cell 0 1", "key X");
		Assert.Equal("-----/+----/-----/", Light(board));
	}

	[Theory]
	[InlineData("cross", "..N..", 2, "-----/--+--/-+++-/--+--/-----/")]
	[InlineData("star", "..L..", 2, "-----/-+-+-/--+--/-+-+-/-----/")]
	[InlineData("circle", "..M..", 2, "-----/-+++-/-+++-/-+++-/-----/")]
	[InlineData("blocker stops a pattern", ".#N..", 2, "-----/--+--/--++-/--+--/-----/")]
	[InlineData("blocker stops a beam", "I.#..", 0, "-----/-----/++---/-----/-----/")]
	[InlineData("beam crosses a hole", "I._..", 0, "-----/-----/++_++/-----/-----/")]
	[InlineData("gate its way", "I.6..", 0, "-----/-----/+++++/-----/-----/")]
	[InlineData("gate against", "I.4..", 0, "-----/-----/++---/-----/-----/")]
	[InlineData("mirror stops the beam and fires", "I.E..", 0, "-----/--+--/++++-/--+--/-----/")]
	[InlineData("plain detonator fires and lets the beam on", "I.N..", 0, "-----/--+--/+++++/--+--/-----/")]
	[InlineData("dark detonator does not fire", "..N..", 4, "-----/-----/----+/-----/-----/")]
	public void LightPatternsAndWhatStopsThem(string name, string middleRow, int startX, string light)
	{
		Board board = Play("rule " + name, new[] { ".....", ".....", middleRow, ".....", "*...." }, startX, 2, NoToolbar);
		Assert.Equal(light, Light(board));
	}

	[Fact]
	public void AWinNeedsEveryMineLitAndEveryStayAliverDark()
	{
		Board board = Play("win", new[] { "*@...", "...*.", "*...." }, 1, 1, Toolbar(star: 1, circle: 2));
		// The scripts' default: the board is not hidden before the summary is queued.
		board.hideBoardBeforeSummary = false;
		PlayerProgress progress = TestGame.Find<ApplicationModel>().GetPlayerProgress();
		TestGame.Run("key W", "cell 1 1");
		Assert.Equal("+-+--/-+---/+-+--/", Light(board));
		Assert.False(progress.IsLevelComplete(1, 1));
		TestGame.Run("cell 1 1", "key X", "key E", "cell 1 1", "key E", "cell 2 2");
		Assert.Equal("+++--/++++-/++++-/", Light(board));
		Assert.False(progress.IsLevelComplete(1, 1));
		Drag(Slot(board, DetonatorType.StarDetonator), ScreenPrinter.CellToScreen(1, 1));
		Assert.True(progress.IsLevelComplete(1, 1));
		TestGame.Run("frames 300");
		Assert.True(TestGame.Find<GameCanvas>().summaryWithoutKeyPanel.gameObject.activeSelf);
	}

	/// <summary>
	/// The generator puts one cross on the first start field, and another cross only where it
	/// lights a cell that nothing lit: there is no such cell here, whether the other cells are lit
	/// by the first cross or are a second start field. The crosses stay in the toolbar and the
	/// mines go on the lit cells.
	/// </summary>
	[Theory]
	[InlineData("1 2 1", "*.*/ -+-/ 30000000")]
	[InlineData("2 1 1 2 1", ".*/ ++/ 30000000")]
	public void AGeneratorWithNoCellForItsDetonatorsLeavesThemInTheToolbar(string startFields, string state)
	{
		string row = new string('.', state.IndexOf('/'));
		File.WriteAllText(Path.Combine(LevelsFolder, "test_generated.txt"),
			"GENERATOR 2 0\ngenerated\n" + row.Length + "\n1\n" + startFields + "\n" + row + "\n3\n0\n0\n0\n0\n0\n0\n0\n");
		TestGame.Start();
		TestGame.Find<ApplicationModel>().GetLevelDataOfCurrentStage(1).levelName = "test_generated";
		TestGame.OpenLevel(1, 1);
		Assert.Equal(state, State(TestGame.Find<Board>()));
	}

	[Fact]
	public void ADetonatorBuiltUnderTheRestingMouseHasItsStartFirst()
	{
		TestGame.Start();
		TestGame.Run("button PlayButton", "frames 120", "button UnlockAllButton", "button Stage2Button", "frames 120",
			"button Level1Button", "frames 300");
		// The win leaves the mouse on cell 3 2, where the next level has its fixed circle.
		TestGame.Run("key W", "cell 0 1", "key W", "cell 2 1", "key E", "cell 1 2", "key E", "cell 3 2", "frames 300",
			"button NextLevelWithoutBonusButton", "frames 300", "key Q", "cell 0 1", "key W", "cell 2 1", "frames 300");
		Assert.True(TestGame.Find<ApplicationModel>().GetPlayerProgress().IsLevelComplete(2, 2));
	}

	[Fact]
	public void MirrorCrossAndCircleArePickedByKeyAndByClickAndLightTheirMines()
	{
		TestGame.Start();
		TestGame.Find<ApplicationModel>().GetLevelDataOfCurrentStage(1).levelName = "s3_l2";
		TestGame.OpenLevel(1, 1);
		Board board = TestGame.Find<Board>();
		TestGame.Run("key Q", "cell 0 1", "key W", "cell 1 1", "key Q", "cell 2 0", "key W", "cell 3 0", "key Q", "cell 4 1");
		// The mirror circle by its key D lights the mine beside it; the mirror cross, by a click on
		// its stack, the last one.
		TestGame.Run("key D", "cell 0 2");
		Assert.Equal("_++++_/++_+++/++__+-/_+---_/", Light(board));
		Program.Click(Slot(board, DetonatorType.MirrorCrossDetonator));
		TestGame.Run("cell 1 3", "frames 300");
		Assert.EndsWith(" 00000000", State(board));
		Assert.True(TestGame.Find<ApplicationModel>().GetPlayerProgress().IsLevelCompleteWithBonus(1, 1));
	}

	private static Board PlayStarLevel()
	{
		return Play("star", new[] { "*..$", "....", "...." }, 0, 1, Toolbar(cross: 2, star: 1), new[] { "....", "nnl.", "...." });
	}

	[Fact]
	public void AStarWinFliesTheKeyToTheCounterThenTheNextLevelIsBuilt()
	{
		Board board = PlayStarLevel();
		GameCanvas canvas = TestGame.Find<GameCanvas>();
		TestGame.Run("key Q", "cell 0 1", "frames 60");
		Assert.True(canvas.nextLevelQuestionPanel.GetBool("visible"));
		TestGame.Run("button ContinueLevelButton", "frames 5");
		// The hidden question's object is deactivated, as its hide animation would.
		Assert.False(canvas.nextLevelQuestionPanel.gameObject.activeSelf);
		TestGame.Run("key Q", "cell 1 1", "key W", "cell 2 1", "frames 30");
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<EffectSettings>(), key => key.UseMoveVector && key.MoveVector.magnitude > 0);
		Assert.Equal("0", TestGame.Find<KeyCounterScript>().keyCountText.text);
		TestGame.Run("frames 200");
		Assert.Equal("1", TestGame.Find<KeyCounterScript>().keyCountText.text);
		Assert.True(canvas.summaryWithKeyPanel.gameObject.activeSelf);
		TestGame.Run("button NextLevelWithBonusButton", "frames 200");
		board = TestGame.Find<Board>();
		Assert.Equal(2, TestGame.Find<ApplicationModel>().GetCurrentLevel());
		Assert.True(board.IsBuildingEffectComplete());
		Assert.Equal("*...$/...../....*/ -----/--+--/-----/ 12000000", State(board));
		// The next level's toolbar is laid out again, one place a stack.
		Assert.NotEqual(Slot(board, DetonatorType.CrossDetonator), Slot(board, DetonatorType.StarDetonator));
		// The win was saved.
		TestGame.Start(keepSaves: true);
		Assert.True(TestGame.Find<ApplicationModel>().GetPlayerProgress().IsLevelCompleteWithBonus(1, 1));
	}

	[Fact]
	public void AWinWithoutTheStarCanBeTakenAsItIs()
	{
		PlayStarLevel();
		GameCanvas canvas = TestGame.Find<GameCanvas>();
		TestGame.Run("key Q", "cell 0 1", "frames 60", "button AcceptWinButton", "frames 120");
		Assert.True(canvas.summaryWithoutKeyPanel.gameObject.activeSelf);
		Assert.True(canvas.keyPadObject.activeSelf);
		PlayerProgress progress = TestGame.Find<ApplicationModel>().GetPlayerProgress();
		Assert.True(progress.IsLevelComplete(1, 1));
		Assert.False(progress.IsLevelCompleteWithBonus(1, 1));
		Assert.Equal(0, progress.GetKeysCount());
	}

	[Fact]
	public void TheGamePanelButtonsHandOnToTheBoard()
	{
		Board board = Play("buttons", new[] { "....*", ".....", "..n.." }, 0, 1, Toolbar(cross: 2), null, "startText: STORY_S1_T1\n");
		GameCanvas canvas = TestGame.Find<GameCanvas>();
		string start = State(board);
		// The story avatar tells the level's text with its voice, and holds the level until Play.
		Assert.True(canvas.storyAvatar.GetBool("visible"));
		Assert.StartsWith("Welcome to the village!", canvas.storyAvatarText.GetComponent<UnityEngine.UI.Text>().text);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), source => source.isPlaying && source.clip && source.clip.name == "STORY_S1_T1");
		TestGame.Run("key Q", "cell 0 1");
		Assert.Equal(start, State(board));
		TestGame.Run("button StoryPlayButton", "frames 5");
		Assert.False(canvas.storyAvatar.GetBool("visible"));
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<AudioSource>(), source => source.clip && source.clip.name == "STORY_S1_T1");

		TestGame.Run("key Q", "cell 0 1", "button UndoButton");
		Assert.Equal(start, State(board));
		TestGame.Run("key Q", "cell 0 1", "cell 2 2", "cell 1 1", "button RestartButton");
		Assert.Equal(start, State(board));
		Assert.False(canvas.undoButton.GetComponent<UnityEngine.UI.Button>().interactable);

		TestGame.Run("button SoundButton", "frames 5");
		Assert.True(canvas.audioPanel.activeSelf);
		Assert.False(board.IsBuildingEffectComplete());
		TestGame.Run("button AudioBackButton", "frames 5");
		Assert.False(canvas.audioPanel.activeSelf);
		Assert.True(board.IsBuildingEffectComplete());

		TestGame.Run("button MainMenuButton", "frames 300");
		Assert.Null(TestGame.Find<Board>());
		MenuCanvas menu = TestGame.Find<MenuCanvas>();
		Assert.True(menu.levelsPanel.activeInHierarchy);
		Assert.True(menu.stageLevelButtons[0].activeInHierarchy);
	}

	[Fact]
	public void AHintBlinksOnTheCellThenGoesAndTheButtonLoadsAgain()
	{
		Board board = Play("hint", new[] { "....*", ".....", "....." }, 0, 1, Toolbar(cross: 1), new[] { ".....", "n....", "....." });
		HintButton hintButton = TestGame.Find<HintButton>();
		for (int i = 0; i < 400 && hintButton.image.fillAmount < 1; i++)
		{
			TestGame.Run("frames 1");
		}
		TestGame.Run("button HintButton");
		DetonatorScript hint = UnityEngine.Object.FindObjectsOfType<DetonatorScript>().Single(d => d.GetParent() is Board && d.GetPosOnGridX() < 0);
		Assert.Equal(DetonatorType.CrossDetonator, hint.GetDetonatorType());
		Assert.Equal(board.GetPiecePosition(0, 1).x, hint.transform.position.x, 3);
		Assert.Equal(0f, hintButton.image.fillAmount, 2);
		Assert.False(hintButton.button.enabled);
		TestGame.Run("frames 200");
		Assert.False(hint);
		TestGame.Run("frames 120");
		Assert.Equal(1f, hintButton.image.fillAmount);
		Assert.True(hintButton.button.enabled && hintButton.button.interactable);
		// Once the hinted detonator is in place there is nothing more to hint.
		TestGame.Run("key Q", "cell 0 1");
		Assert.False(hintButton.button.interactable);
	}

	[Fact]
	public void TheHintPrefersALitCellWhoseDetonatorIsInTheToolbar()
	{
		Board board = Play("hint choice", new[] { "....*", ".....", "....." }, 0, 1, Toolbar(cross: 1, star: 1), new[] { "l....", "n....", "....m" });
		int x, y;
		BoardPieceCharSignature hint;
		Assert.True(board.GetHint(out x, out y, out hint));
		Assert.Equal((0, 1, BoardPieceCharSignature.MovableDetonatorCrossDown), (x, y, hint));
		// A wrong detonator on the hinted cell does not count.
		TestGame.Run("key W", "cell 0 1");
		board.GetHint(out x, out y, out hint);
		Assert.Equal((0, 1), (x, y));
		TestGame.Run("cell 0 1", "key X", "key Q", "cell 0 1");
		board.GetHint(out x, out y, out hint);
		Assert.Equal((0, 0), (x, y));
		// Last, a dark cell whose detonator the toolbar lacks.
		TestGame.Run("key W", "cell 0 0");
		board.GetHint(out x, out y, out hint);
		Assert.Equal((4, 2), (x, y));
	}

	[Theory]
	[InlineData("key Q", "cell 1 1")]
	[InlineData("cell 2 2", "key X")]
	[InlineData("drag star onto 2 2")]
	[InlineData("cell 0 2", "cell 1 1")]
	[InlineData("turn 2 2")]
	public void UndoTakesBackEachKindOfMove(params string[] move)
	{
		Board board = Play("undo", new[] { "....*", ".....", "n.i.." }, 0, 1, Toolbar(cross: 1, star: 1, arrow: 1));
		string start = State(board);
		foreach (string command in move)
		{
			string[] words = command.Split(' ');
			if (words[0] == "drag")
			{
				Drag(Slot(board, DetonatorType.StarDetonator), ScreenPrinter.CellToScreen(2, 2));
			}
			else if (words[0] == "turn")
			{
				TestGame.Run("cell 2 2");
				DetonatorScript arrow = (DetonatorScript)board.GetBoardPiece(Board.BOARD_LAYER_MAIN, 2, 2);
				Program.Click(Screen(arrow.upRotateMarkerOnPC.transform.position));
			}
			else
			{
				TestGame.Run(command);
			}
		}
		Assert.NotEqual(start, State(board));
		TestGame.Run("button UndoButton");
		Assert.Equal(start, State(board));
		Assert.False(TestGame.Find<GameCanvas>().undoButton.GetComponent<UnityEngine.UI.Button>().interactable);
	}
}
