/*
 * Drives the game through the TestGame host with typed commands (keys, cell picks, button presses,
 * frame counts) and then checks what PlayerProgress, ApplicationModel, the canvases and the
 * achievement store hold. The first group plays levels end to end from recorded solutions,
 * reaching each state by play or by debug unlocks. The second group calls PlayerProgress,
 * ApplicationModel and Achievements directly to pin down the counting rules that play rests on.
 * The helpers look the model up again on each call, and a test that restarts the host reads the
 * model again afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Type = Achievements.AchievementType;

/// <summary>
/// What a player earns across levels: keys and segments, stages, achievements, the rate prompt and
/// the generated level.
/// </summary>
public class ProgressTests
{
	// Stage 1 solutions, as typed at the host.
	private static readonly string[] WinS1L1 = { "key Q", "cell 0 1", "key Q", "cell 1 1", "key Q", "cell 2 1", "frames 300" };
	/// <summary>
	/// Taking the star here is what leaves the player holding one key, which the first test reads
	/// from the key counter and spends on segment 2.
	/// </summary>
	private static readonly string[] WinS1L2WithStar = { "key Q", "cell 2 1", "key W", "cell 1 1", "key W", "cell 3 1", "frames 400" };
	// The star goes to (1,1) and the board cross to (2,0): the mine is lit, the star is not.
	private static readonly string[] WinS1L3WithoutStar = { "key Q", "cell 0 1", "key W", "cell 1 1", "cell 4 2", "cell 2 0", "frames 400" };
	/// <summary>
	/// Used both after segment 3 is bought from the menu and after debug unlocks, so it must win
	/// level 4 from either starting state.
	/// </summary>
	private static readonly string[] WinS1L4 = { "key W", "cell 1 1", "key W", "cell 4 2", "key Q", "cell 0 2", "key Q", "cell 5 1", "frames 600" };

	/// <summary>
	/// Looked up on every call rather than kept, so after TestGame.Start(keepSaves: true) it
	/// returns the new run's model.
	/// </summary>
	private static ApplicationModel Model()
	{
		return TestGame.Find<ApplicationModel>();
	}

	private static PlayerProgress Progress()
	{
		return Model().GetPlayerProgress();
	}

	/// <summary>
	/// Both must hold: an active panel whose animator has cleared "visible" counts as hidden, and
	/// so does a panel with "visible" set on an inactive object.
	/// </summary>
	private static bool Shown(Animator panel)
	{
		return panel.gameObject.activeSelf && panel.GetBool("visible");
	}

	/// <summary>
	/// A new player wins level 1, then level 2 with its star, and stands before segment 2.
	/// </summary>
	private static void WinFirstTwoLevels()
	{
		TestGame.Start();
		TestGame.OpenLevel(1, 1);
		TestGame.Run(WinS1L1);
		// Level 1 gives no star, so its win is closed with the no-bonus button, while the star win
		// of level 2 is closed with the bonus button.
		TestGame.Run("button NextLevelWithoutBonusButton", "frames 300");
		TestGame.Run(WinS1L2WithStar);
		TestGame.Run("button NextLevelWithBonusButton", "frames 300");
	}

	// -----------------------------------------------------------------------------------------
	// played through the host
	// -----------------------------------------------------------------------------------------

	[Fact]
	public void AStarWinGivesAKeyThatUnlocksTheNextSegmentElseTheKeysMissingAreTold()
	{
		WinFirstTwoLevels();
		GameCanvas canvas = TestGame.Find<GameCanvas>();
		// One key is held and segment 2 is priced at one, so the unlock question is shown with a
		// price of "1".
		Assert.Equal("1", TestGame.Find<KeyCounterScript>().keyCountText.text);
		Assert.True(Shown(canvas.unlockSegmentQuestion));
		Assert.Equal("1", canvas.unlockSegmentPriceText.text);

		// Buying spends the only key (1 − 1 = 0), and both the stored count and the counter text
		// must drop to zero, while the current level moves on to 3.
		TestGame.Run("button UnlockSegmentButton", "frames 400");
		Assert.True(Progress().IsSegmentUnlocked(1, 2));
		Assert.Equal(0, Progress().GetKeysCount());
		Assert.Equal("0", TestGame.Find<KeyCounterScript>().keyCountText.text);
		Assert.True(canvas.newSegmentUnlockedAnimation.GetTrigger("show"));
		Assert.Equal(3, Model().GetCurrentLevel());

		// Level 3 won without its star leaves no key for segment 3.
		TestGame.Run(WinS1L3WithoutStar);
		// The win is accepted before asking for the next level; with no key held, the next segment
		// cannot be bought and the message is shown instead of the unlock question.
		TestGame.Run("button AcceptWinButton", "frames 400", "button NextLevelWithoutBonusButton", "frames 400");
		Assert.True(Shown(canvas.notEnoughtKeysMessage));
		Assert.Contains("1", canvas.notEnoughtKeysText.GetComponent<UnityEngine.UI.Text>().text);
		Assert.False(Progress().IsSegmentUnlocked(1, 3));
	}

	[Fact]
	public void WinningAStagesLastLevelOpensTheNextStageAndAsksWhereToGo()
	{
		// The key of level 2 buys segment 3 from the menu, so level 4 is won with level 3 open.
		WinFirstTwoLevels();
		// The menu route spends the level 2 key on segment 3 and opens level 4 directly, skipping
		// level 3.
		TestGame.Run("button UnlockSegmentMenuButton", "frames 400", "button UnlockSegment3Button", "frames 2", "button Level4Button", "frames 400");
		TestGame.Run(WinS1L4);
		TestGame.Run("button NextLevelWithoutBonusButton", "frames 400");
		GameCanvas canvas = TestGame.Find<GameCanvas>();
		// Winning stage 1's last level opens stage 2 segment 1 and grants UNLOCK_GARDEN before the
		// player answers where to go.
		Assert.True(Shown(canvas.newStageUnlockQuestion));
		Assert.Equal("Garden", canvas.newAreaNameText.GetComponent<UnityEngine.UI.Text>().text);
		Assert.True(Progress().IsSegmentUnlocked(2, 1));
		Assert.True(Model().IsAchievementUnlocked(Type.UNLOCK_GARDEN));

		// Index 1 of the menu arrays is checked here: stage 2's lock is hidden and its unlock
		// animation is triggered.
		TestGame.Run("button GoToStagesButton", "frames 600");
		MenuCanvas menu = TestGame.Find<MenuCanvas>();
		Assert.True(menu.stagesPanel.activeInHierarchy);
		Assert.False(menu.stageLockedObjects[1].activeSelf);
		Assert.True(menu.stageUnlockAnimations[1].GetTrigger("show"));
	}

	[Fact]
	public void StayingInTheStageGoesOnInIt()
	{
		WinFirstTwoLevels();
		TestGame.Run("button UnlockSegmentMenuButton", "frames 400", "button UnlockSegment3Button", "frames 2", "button Level4Button", "frames 400");
		TestGame.Run(WinS1L4);
		// Staying hides the question and keeps the board loaded, with stage 1 and level 4 still
		// current.
		TestGame.Run("button NextLevelWithoutBonusButton", "frames 400", "button StayInStageButton", "frames 400");
		Assert.False(TestGame.Find<GameCanvas>().newStageUnlockQuestion.gameObject.activeSelf);
		Assert.NotNull(TestGame.Find<Board>());
		Assert.Equal(1, Model().GetCurrentStage());
		Assert.Equal(4, Model().GetCurrentLevel());
	}

	/// <summary>
	/// The flag decides whether level 3 counts as done with its key, which picks the keyed or
	/// unkeyed area panel, its voice clip and whether VILLAGE_KEYS is granted;
	/// FINISH_ALL_LEVELS_IN_VILLAGE is expected in both cases.
	/// </summary>
	[Theory]
	[InlineData(true, "GAME_AREA_COMPLETED_WITH_KEYS", "CompleteAreaWithKeysButton")]
	[InlineData(false, "GAME_AREA_COMPLETED", "CompleteAreaWithoutKeysButton")]
	public void FinishingEveryLevelOfAStageShowsTheAreaPanelWithItsVoice(bool allKeys, string voice, string okButton)
	{
		TestGame.Start();
		// Levels 1 to 3 done before (with or without the key of level 3); level 4 is played.
		Progress().DebugUnlockAll(1, -1);
		Progress().DebugUnlockLevel(1, 1, false);
		Progress().DebugUnlockLevel(1, 2, true);
		Progress().DebugUnlockLevel(1, 3, allKeys);
		TestGame.OpenLevel(1, 4);
		TestGame.Run(WinS1L4);
		TestGame.Run("button NextLevelWithoutBonusButton", "frames 400");
		GameCanvas canvas = TestGame.Find<GameCanvas>();
		Assert.True(Shown(allKeys ? canvas.summaryAreaCompletedWithKeyPanel : canvas.summaryAreaCompletedWithoutKeyPanel));
		Assert.False(Shown(allKeys ? canvas.summaryAreaCompletedWithoutKeyPanel : canvas.summaryAreaCompletedWithKeyPanel));
		// The voice counts as played if any audio source on the model carries a clip of that name.
		Assert.Contains(Model().GetComponents<AudioSource>(), source => source.clip && source.clip.name == voice);
		Assert.Equal(allKeys, Model().IsAchievementUnlocked(Type.VILLAGE_KEYS));
		Assert.True(Model().IsAchievementUnlocked(Type.FINISH_ALL_LEVELS_IN_VILLAGE));

		// Either confirm button leads to the stages panel with stage 2's unlock animation
		// triggered.
		TestGame.Run("button " + okButton, "frames 600");
		MenuCanvas menu = TestGame.Find<MenuCanvas>();
		Assert.True(menu.stagesPanel.activeInHierarchy);
		Assert.True(menu.stageUnlockAnimations[1].GetTrigger("show"));
	}

	[Fact]
	public void TheLastLevelOfTheLastStageClosesTheGameIntoTheOutroThenTheStages()
	{
		TestGame.Start();
		// Console output is captured before play so that the "Load Outro" line written during the
		// ending is in the log.
		StringWriter log = new StringWriter();
		System.Console.SetOut(log);
		// The cheat opens every level, so stage 4 level 4 can be chosen straight from the menu.
		TestGame.Run("button PlayButton", "frames 120", "button CheatUnlockAllLevelsButton", "frames 2");
		TestGame.Run("button Stage4Button", "frames 120", "button Level4Button", "frames 400");
		// The arrow is turned right by its right rotate marker, shown after it is put down.
		TestGame.Run("key R", "cell 0 1", "click 451 405", "frames 30", "key S", "cell 3 1", "key Q", "cell 4 0", "key E", "cell 2 2", "frames 600");
		TestGame.Run("button NextLevelWithoutBonusButton", "frames 2");
		// Two frames after the button, the screen circle is already running; 1200 frames later the
		// outro has loaded and play has returned to the stages panel with no board left.
		Assert.True(TestGame.Find<ScreenCircleScript>().enabled);
		TestGame.Run("frames 1200");
		Assert.Contains("Load Outro", log.ToString());
		Assert.True(TestGame.Find<MenuCanvas>().stagesPanel.activeInHierarchy);
		Assert.Null(TestGame.Find<Board>());
	}

	[Fact]
	public void AnAchievementIsShownOnceAndKeptForTheNextStart()
	{
		TestGame.Start();
		TestGame.OpenLevel(1, 1);
		// Take(6) drops the trailing "frames 300", so only 30 frames pass and the notification is
		// caught while it is still up; 400 more frames hide it.
		TestGame.Run(WinS1L1.Take(6).ToArray());
		TestGame.Run("frames 30");
		AchievementNotification notification = TestGame.Find<AchievementNotification>();
		Assert.True(Model().IsAchievementUnlocked(Type.GOOD_START));
		Assert.True(notification.panel.activeSelf);
		Assert.Equal("Good Start", notification.nameText.GetComponent<UnityEngine.UI.Text>().text);
		TestGame.Run("frames 400");
		Assert.False(notification.panel.activeSelf);

		// A second win of the level shows nothing again.
		TestGame.Run("button NextLevelWithoutBonusButton", "frames 300", "button MainMenuButton", "frames 400", "button Level1Button", "frames 400");
		TestGame.Run(WinS1L1.Take(6).ToArray());
		TestGame.Run("frames 30");
		Assert.True(Progress().IsLevelComplete(1, 1));
		Assert.False(notification.panel.activeSelf);

		// After a restart over kept saves, GOOD_START is read back, FIRST_KEY was never earned
		// because no star was taken, and nothing is shown at start.
		TestGame.Start(keepSaves: true);
		Assert.True(Model().IsAchievementUnlocked(Type.GOOD_START));
		Assert.False(Model().IsAchievementUnlocked(Type.FIRST_KEY));
		Assert.False(TestGame.Find<AchievementNotification>().panel.activeSelf);
	}

	[Fact]
	public void TheRatePromptFollowsTheThresholdWinAndItsButtonOpensTheAddress()
	{
		TestGame.Start();
		// A threshold of 1 makes the very first win bring up the prompt.
		Model().RateMeAfterLevelsCount1 = 1;
		StringWriter log = new StringWriter();
		System.Console.SetOut(log);
		TestGame.OpenLevel(1, 1);
		TestGame.Run(WinS1L1);
		TestGame.Run("button NextLevelWithoutBonusButton", "frames 300");
		GameCanvas canvas = TestGame.Find<GameCanvas>();
		Assert.True(Shown(canvas.rateMePanel));

		TestGame.Run("button RateMeButton", "frames 400");
		// The button must log "OpenURL: " with the model's address, close the panel, move on to
		// level 2 and store GameRated as 1.
		Assert.Contains("OpenURL: " + Model().rateMeUrl, log.ToString());
		Assert.False(canvas.rateMePanel.gameObject.activeSelf);
		Assert.Equal(2, Model().GetCurrentLevel());
		Assert.Equal(1, PlayerPrefs.GetInt("GameRated", 0));
	}

	[Fact]
	public void AGeneratedLevelGetsItsPiecesAndHintsFromTheGeneratorAndCanBeWon()
	{
		TestGame.Start();
		TestGame.Run("button PlayButton", "frames 120", "button CheatUnlockAllLevelsButton", "frames 2");
		TestGame.Run("button Stage3Button", "frames 120", "button Level4Button", "frames 400", "button StoryPlayButton", "frames 60");
		Board board = TestGame.Find<Board>();
		List<BoardPieceType> pieces = new List<BoardPieceType>();
		// The main layer is scanned row by row; `if (piece)` uses Unity's object truth test, so
		// empty cells are skipped.
		for (int y = 0; y < board.GetCellsCountY(); y++)
		{
			for (int x = 0; x < board.GetCellsCountX(); x++)
			{
				BoardPiece piece = board.GetBoardPiece(Board.BOARD_LAYER_MAIN, x, y);
				if (piece)
				{
					pieces.Add(piece.GetBoardPieceType());
				}
			}
		}
		// The generator must place three mines and one StayAliver and leave every detonator to the
		// player.
		Assert.Equal(3, pieces.Count(type => type == BoardPieceType.Mine));
		Assert.Equal(1, pieces.Count(type => type == BoardPieceType.StayAliver));
		Assert.DoesNotContain(BoardPieceType.Detonator, pieces);

		// The player follows the hints, one detonator each.
		string[] keys = { "Q", "W", "E", "R", "A", "S", "D", "F" };
		int x0, y0;
		BoardPieceCharSignature hint;
		// Three hints are asked for, one per placement, and each must be available; its position
		// and signature turn into a cell pick and a key.
		for (int placed = 0; placed < 3; placed++)
		{
			Assert.True(board.GetHint(out x0, out y0, out hint));
			DetonatorType type = DetonatorScript.CharSignatureToDetonatorTypeForMovableDetonator(hint);
			TestGame.Run("key " + keys[(int)type], "cell " + x0 + " " + y0, "frames 60");
		}
		// The extra frames let the level finish, so stage 3 level 4 is complete and the no-key
		// summary is visible.
		TestGame.Run("frames 400");
		Assert.True(Progress().IsLevelComplete(3, 4));
		Assert.True(TestGame.Find<GameCanvas>().summaryWithoutKeyPanel.GetBool("visible"));
	}

	// -----------------------------------------------------------------------------------------
	// the rules that play rests on
	// -----------------------------------------------------------------------------------------

	[Fact]
	public void PlayerProgressCountsKeysOnceAndOpensTheNextStageAtAStagesLastLevel()
	{
		// Built without the host; only segment 1 of stage 1 starts open.
		PlayerProgress progress = new PlayerProgress(new List<int> { 2, 2 }, new List<int> { 4, 4 }, 3);
		Assert.True(progress.IsSegmentUnlocked(1, 1));
		Assert.False(progress.IsSegmentUnlocked(1, 2));
		Assert.False(progress.IsSegmentUnlocked(2, 1));

		// A win without the key flag adds no key; the same win with it adds one, and repeating it
		// adds none, so each count stays at 1.
		Assert.False(progress.LevelComplete(1, 2, false, false));
		Assert.Equal(0, progress.GetKeysCount());
		Assert.False(progress.LevelComplete(1, 2, true, true));
		Assert.False(progress.LevelComplete(1, 2, true, true));
		Assert.Equal(1, progress.GetKeysCount());
		Assert.Equal(1, progress.GetLevelsCompleteCount(1));
		Assert.Equal(1, progress.GetLevelsCompleteWithBonusCount(1));
		Assert.Equal(1, progress.GetLevelsCompleteWithoutUndoOrRestartCount());

		// Buying segment 3 for 1 key takes the count from 1 to 0.
		progress.UnlockSegment(1, 3, 1);
		Assert.Equal(0, progress.GetKeysCount());
		Assert.True(progress.IsSegmentUnlocked(1, 3));

		// LevelComplete returns true only the first time level 4 opens stage 2; the stage 2
		// animation flag reads true once and then false.
		Assert.True(progress.LevelComplete(1, 4, false, false));
		Assert.True(progress.IsSegmentUnlocked(2, 1));
		Assert.False(progress.LevelComplete(1, 4, false, false));
		Assert.True(progress.IsStageUnlockAnimationToShow(2));
		Assert.False(progress.IsStageUnlockAnimationToShow(2));
		// The last stage has no next one.
		Assert.False(progress.LevelComplete(2, 4, false, false));
	}

	[Theory]
	[InlineData(1, Type.VILLAGE_KEYS, Type.FINISH_ALL_LEVELS_IN_VILLAGE, Type.UNLOCK_GARDEN, Type.UNLOCK_VILLAGE_SEGMENT_2)]
	[InlineData(4, Type.TOWER_KEYS, Type.FINISH_ALL_LEVELS_IN_TOWER, null, Type.UNLOCK_TOWER_SEGMENT_2)]
	public void EachStageEventGivesItsOwnAchievement(int stage, Type keys, Type finish, Type? unlockArea, Type segment2)
	{
		TestGame.Start();
		ApplicationModel model = Model();
		// 48 keys left after two purchases matches StartTests, where one purchase leaves 49: each
		// segment here costs one key.
		model.currentStage = stage;
		model.CheatGiveKeys();
		model.UnlockSegment(stage, 2);
		model.UnlockSegment(stage, 3);
		Assert.Equal(48, Progress().GetKeysCount());
		for (int level = 1; level <= 4; level++)
		{
			model.LevelSelected(level);
			// Each level is completed with its own key flag and the second flag set.
			model.LevelComplete(model.GetLevelDataOfCurrentStage(level).levelHasKey, true, false);
		}

		// `segment2 + 1` relies on the segment 3 achievement following segment 2 in the enum;
		// stage 4 has no next area, so it passes null.
		List<Type> expected = new List<Type> { Type.GOOD_START, Type.FIRST_KEY, keys, finish, segment2, segment2 + 1 };
		if (unlockArea.HasValue)
		{
			expected.Add(unlockArea.Value);
		}
		// Every achievement type is checked both ways, so one granted outside the expected list
		// fails under its own name.
		for (Type type = 0; type < Type.ACHIEVEMENTS_COUNT; type++)
		{
			Assert.True(expected.Contains(type) == model.IsAchievementUnlocked(type), type.ToString());
		}
	}

	[Fact]
	public void AllKeysAndAllAchievementsFollowTheOthers()
	{
		Achievements achievements = new Achievements();
		// ALL_KEYS follows only once the last area-keys achievement is unlocked as well.
		for (Type type = Type.FIRST_AREA_KEYS; type < Type.LAST_AREA_KEYS; type++)
		{
			achievements.UnlockAchievement(type);
		}
		Assert.False(achievements.IsAchievementUnlocked(Type.ALL_KEYS));
		achievements.UnlockAchievement(Type.LAST_AREA_KEYS);
		Assert.True(achievements.IsAchievementUnlocked(Type.ALL_KEYS));

		// Every type below FINISH_X_LEVES_WITHOUT_UNDO_OR_RESTART is unlocked, yet
		// GET_ALL_ACHIEVMENTS waits for that last one.
		for (Type type = 0; type < Type.FINISH_X_LEVES_WITHOUT_UNDO_OR_RESTART; type++)
		{
			achievements.UnlockAchievement(type);
		}
		Assert.False(achievements.IsAchievementUnlocked(Type.GET_ALL_ACHIEVMENTS));
		achievements.UnlockAchievement(Type.FINISH_X_LEVES_WITHOUT_UNDO_OR_RESTART);
		Assert.True(achievements.IsAchievementUnlocked(Type.GET_ALL_ACHIEVMENTS));
	}

	[Fact]
	public void LevelsWithoutUndoOrRestartCountTowardsTheirAchievement()
	{
		TestGame.Start();
		ApplicationModel model = Model();
		// With a target of 2, only completions whose second argument is true count: level 2 makes
		// one, and level 1 replayed that way makes two.
		model.finishXLevelsWithoudUndoOrRestartForAchievement = 2;
		model.LevelSelected(1);
		model.LevelComplete(false, false, false);
		model.LevelSelected(2);
		model.LevelComplete(false, true, false);
		Assert.False(model.IsAchievementUnlocked(Type.FINISH_X_LEVES_WITHOUT_UNDO_OR_RESTART));
		model.LevelSelected(1);
		model.LevelComplete(false, true, false);
		Assert.True(model.IsAchievementUnlocked(Type.FINISH_X_LEVES_WITHOUT_UNDO_OR_RESTART));
	}

	[Fact]
	public void TheRatePromptComesOnlyAtAThresholdAndNeverOnceRated()
	{
		TestGame.Start();
		ApplicationModel model = Model();
		// Thresholds 1 and 3: level 1 makes 1 and prompts, the replay adds nothing, level 2 makes
		// 2 with no prompt, and level 3 makes 3 and prompts.
		model.RateMeAfterLevelsCount1 = 1;
		model.RateMeAfterLevelsCount2 = 3;
		model.LevelSelected(1);
		model.LevelComplete(false, true, false);
		Assert.True(model.IsRateMeMessageToShow());
		// A level won again adds nothing; the second level makes two.
		model.LevelComplete(false, true, false);
		model.LevelSelected(2);
		model.LevelComplete(false, true, false);
		Assert.False(model.IsRateMeMessageToShow());
		model.LevelSelected(3);
		model.LevelComplete(false, true, false);
		Assert.True(model.IsRateMeMessageToShow());

		// Rated in an earlier run: the GameRated pref is read at the next start.
		PlayerPrefs.SetInt("GameRated", 1);
		TestGame.Start(keepSaves: true);
		model = Model();
		model.RateMeAfterLevelsCount2 = 4;
		model.LevelSelected(4);
		model.LevelComplete(false, true, false);
		Assert.False(model.IsRateMeMessageToShow());
	}
}
