using UnityEngine;
using Xunit;

/// <summary>
/// Tutorials as a new player meets them: the menu's tutorial button, the avatar's texts and play
/// button, the moves a script refuses and its delayed steps, restart, skip and the record of what
/// was watched.
/// </summary>
public class TutorialTests
{
	private static ApplicationModel Model
	{
		get { return TestGame.Find<ApplicationModel>(); }
	}

	/// <summary>
	/// The text key the avatar shows, or null while the avatar is hidden.
	/// </summary>
	private static string AvatarText()
	{
		Tutorial tutorial = TestGame.Find<Tutorial>();
		return tutorial.avatar.activeInHierarchy ? tutorial.avatarText.key : null;
	}

	private static bool AnythingPicked()
	{
		return System.Array.Exists(Object.FindObjectsOfType<DetonatorScript>(), detonator => detonator.IsBlinking());
	}

	private static Board Board
	{
		get { return TestGame.Find<Board>(); }
	}

	/// <summary>
	/// Stages 2-4 are locked on a new save; the menu's debug cheat opens them.
	/// </summary>
	private static void OpenTutorial(int stage)
	{
		TestGame.Run("button CheatUnlockAllLevelsButton", "button PlayButton", "frames 120", "button Stage" + stage + "Button",
			"frames 120", "button TutorialButton", "frames 300");
	}

	[Fact]
	public void StageOneTutorialsPlayInOrderThenLevelOneFollows()
	{
		TestGame.Start();
		TestGame.Run("button PlayButton", "frames 120", "button Stage1Button", "frames 120", "button TutorialButton", "frames 300",
			"button StoryPlayButton", "frames 60", "key Q", "cell 1 1", "frames 300", "button NextLevelWithoutBonusButton", "frames 300",
			"button StoryPlayButton", "frames 60", "key Q", "cell 0 1", "key Q", "cell 1 1", "key Q", "cell 2 1", "key Q", "cell 3 1",
			"frames 300", "button NextLevelWithoutBonusButton", "frames 300");
		Assert.Equal("s1_t3", Model.GetCurrentLevelName());
		Assert.Equal("TUTORIAL_S1_L5_01", AvatarText());
		TestGame.Run("button TutorialPlayButton", "frames 30", "button TutorialPlayButton", "frames 30");
		Assert.Equal("TUTORIAL_S1_L6_02", AvatarText());
		// The swap lights both mines; the closing text comes 1.5 s after the win.
		TestGame.Run("cell 1 2", "cell 4 2", "frames 200");
		Assert.Equal("TUTORIAL_S1_L6_06", AvatarText());
		TestGame.Run("button TutorialPlayButton", "frames 400");
		Assert.False(Model.IsCurrentStageTutorial());
		Assert.Equal("s1_l1", Model.GetCurrentLevelName());
		Assert.Null(AvatarText());
	}

	[Fact]
	public void ScriptRefusesAMoveThenAllowsTheOneItAsksFor()
	{
		TestGame.Start();
		OpenTutorial(4);
		Assert.Equal("TUTORIAL_S4_L1_01", AvatarText());
		// Frozen input: a key picks nothing, a click on the field places nothing.
		TestGame.Run("key W");
		Assert.False(AnythingPicked());
		TestGame.Run("cell 2 4", "frames 30");
		Assert.Null(Board.GetBoardPiece(Board.BOARD_LAYER_MAIN, 2, 4));
		// The star, dragged to the glowing field, is refused and goes back to the toolbar.
		TestGame.Run("button TutorialPlayButton", "frames 60");
		Vector3 star = Camera.main.WorldToScreenPoint(Board.GetToolbar().GetSlotPosition(DetonatorType.StarDetonator));
		Vector3 field = ScreenPrinter.CellToScreen(2, 4);
		TestGame.Run("drag " + (int)star.x + " " + (int)star.y + " " + (int)field.x + " " + (int)field.y, "frames 60");
		Assert.Null(Board.GetBoardPiece(Board.BOARD_LAYER_MAIN, 2, 4));
		Assert.Equal(1, Board.GetToolbar().GetDetonatorsCount((int)DetonatorType.StarDetonator));
		Assert.Equal("TUTORIAL_S4_L1_05", AvatarText());
		// The arrow is taken; its beam lighting the top mine moves the script on.
		TestGame.Run("button TutorialPlayButton", "frames 30", "key R", "cell 2 4", "frames 200");
		Assert.NotNull(Board.GetBoardPiece(Board.BOARD_LAYER_MAIN, 2, 4));
		Assert.Equal("TUTORIAL_S4_L1_02", AvatarText());
	}

	[Fact]
	public void DelayedStepComesAfterItsDelayAndWaitsBehindTheAudioPanel()
	{
		TestGame.Start();
		OpenTutorial(2);
		// The circle on the glowing field queues the next text 1.5 s later.
		TestGame.Run("button TutorialPlayButton", "frames 30", "key E", "cell 2 1", "frames 60");
		Assert.Null(AvatarText());
		TestGame.Run("button SoundButton", "frames 120");
		Assert.Null(AvatarText());
		// Back from the panel, the input is still frozen for the step.
		TestGame.Run("button AudioBackButton", "frames 10", "key Q");
		Assert.False(AnythingPicked());
		Assert.Null(AvatarText());
		TestGame.Run("frames 30");
		Assert.Equal("TUTORIAL_S2_L1_03", AvatarText());
	}

	[Fact]
	public void RestartStartsTheScriptAgainAndDropsItsPendingStep()
	{
		TestGame.Start();
		OpenTutorial(2);
		TestGame.Run("button TutorialPlayButton", "frames 30", "key E", "cell 2 1", "frames 30", "button RestartButton", "frames 150");
		Assert.Equal("TUTORIAL_S2_L1_01", AvatarText());
		Assert.Null(Board.GetBoardPiece(Board.BOARD_LAYER_MAIN, 2, 1));
		TestGame.Run("button TutorialPlayButton", "frames 30");
		Assert.Equal("TUTORIAL_S2_L1_02", AvatarText());
	}

	[Fact]
	public void SkippedTutorialIsNotRecordedAndWatchingEveryOneUnlocksGoodStudent()
	{
		TestGame.Start();
		PlayerProgress progress = Model.GetPlayerProgress();
		int[] tutorialsInStage = { 3, 3, 2, 3 };
		for (int stage = 1; stage <= 4; stage++)
		{
			for (int level = stage == 4 ? 3 : 1; level <= tutorialsInStage[stage - 1]; level++)
			{
				progress.TutorialWatched(stage, level);
			}
		}
		// Skip the first, watch the second: one is still missing.
		OpenTutorial(4);
		TestGame.Run("button SkipTutorialButton", "frames 400");
		Assert.Equal("s4_t2", Model.GetCurrentLevelName());
		TestGame.Run("button TutorialPlayButton", "frames 30", "button TutorialPlayButton", "frames 30", "key F", "cell 2 3", "frames 200");
		Assert.Equal("TUTORIAL_S4_L2_03", AvatarText());
		Assert.False(Model.GetPlayerProgress().IsAllTutorialsWatched());
		Assert.False(Model.IsAchievementUnlocked(Achievements.AchievementType.GOOD_STUDENT));
		// Back from the menu, the first one watched to its end completes the set.
		TestGame.Run("button TutorialPlayButton", "frames 400", "button MainMenuButton", "frames 300", "button TutorialButton", "frames 300",
			"button TutorialPlayButton", "frames 30", "key R", "cell 2 4", "frames 200", "button TutorialPlayButton", "frames 30",
			"button TutorialPlayButton", "frames 30", "key W", "cell 2 2", "frames 300");
		Assert.True(Model.GetPlayerProgress().IsAllTutorialsWatched());
		Assert.True(Model.IsAchievementUnlocked(Achievements.AchievementType.GOOD_STUDENT));
	}
}
