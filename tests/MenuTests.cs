/*
 * Drives the game's menu through TestGame, which starts the game and runs scripted steps such as
 * "button X", "frames N", "key K", "slider S v" and "cell x y". The tests then check the menu's
 * panels and texts and the ApplicationModel's progress and settings. Each test begins with
 * TestGame.Start. Passing keepSaves: true starts again over the same saves, which is how settings
 * and progress are checked across starts. The helpers search the objects FindObjectsOfType returns
 * by name, so renaming a scene object breaks the lookups that use that name.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// Both properties search again on every use, so they follow scene loads. Menu reads null while
	/// no MenuCanvas exists, as the intro test asserts.
	/// </summary>
	private static MenuCanvas Menu => TestGame.Find<MenuCanvas>();
	private static ApplicationModel Model => TestGame.Find<ApplicationModel>();

	/// <summary>
	/// Returns the text of the first Text object with this name. First throws if none has it, which
	/// fails the test.
	/// </summary>
	private static string TextOf(string name)
	{
		return UnityEngine.Object.FindObjectsOfType<Text>().First(text => text.name == name).text;
	}

	/// <summary>
	/// True when any Transform found has this name. Names like Level3Locked and Level3Unlocked tell
	/// which variant of an object the screen built.
	/// </summary>
	private static bool Shown(string name)
	{
		return UnityEngine.Object.FindObjectsOfType<Transform>().Any(t => t.name == name);
	}

	/// <summary>
	/// Goes from the main menu to a stage's levels panel. The 120 frames after each button give the
	/// panel change time to finish.
	/// </summary>
	private static void ToLevels(int stage)
	{
		TestGame.Run("button PlayButton", "frames 120", "button Stage" + stage + "Button", "frames 120");
	}

	// -----------------------------------------------------------------------------------------
	// stages
	// -----------------------------------------------------------------------------------------

	[Fact]
	public void PlayShowsTheStagesAndBackReturnsThroughThemToTheMainMenu()
	{
		TestGame.Start();
		TestGame.Run("button PlayButton", "frames 120");
		Assert.True(Menu.stagesPanel.activeSelf);
		Assert.False(Menu.mainMenuPanel.activeSelf);
		// stageLockedObjects is indexed from 0: index 0 is stage 1, open on a fresh start, and
		// index 1 is stage 2, still locked.
		Assert.False(Menu.stageLockedObjects[0].activeSelf);
		Assert.True(Menu.stageLockedObjects[1].activeSelf);
		// A locked stage does not open.
		TestGame.Run("button Stage2Button", "frames 120");
		Assert.True(Menu.stagesPanel.activeSelf);
		TestGame.Run("button Stage1Button", "frames 120");
		Assert.True(Menu.levelsPanel.activeSelf);
		TestGame.Run("button LevelsBackButton", "frames 120");
		Assert.True(Menu.stagesPanel.activeSelf);
		TestGame.Run("button StagesBackButton", "frames 120");
		Assert.True(Menu.mainMenuPanel.activeSelf);
	}

	[Fact]
	public void StageProgressWeighsKeyLevelsFourAndPlainLevelsThree()
	{
		TestGame.Start();
		PlayerProgress progress = Model.GetPlayerProgress();
		// Stage 1: levels 1 and 4 plain, 2 and 3 with a key: 14 in all.
		progress.DebugUnlockLevel(1, 1, false);
		// Level 1 completed plain gives 3 of 14. Level 2 completed without its key adds 2 (5/14),
		// and with its key reaches its full 4 (7/14). Compared to 4 decimal places.
		Assert.Equal(3f / 14, Model.GetStageProgress(1), 4);
		progress.DebugUnlockLevel(1, 2, false);
		Assert.Equal(5f / 14, Model.GetStageProgress(1), 4);
		progress.DebugUnlockLevel(1, 2, true);
		Assert.Equal(7f / 14, Model.GetStageProgress(1), 4);
		TestGame.Run("button PlayButton", "frames 120");
		// 7/14 = 0.5 is shown as "50%". Stage 2's text, at index 1, is untouched and reads "0%".
		Assert.Equal("50%", Menu.stageProgressTexts[0].text);
		Assert.Equal("0%", Menu.stageProgressTexts[1].text);
	}

	// -----------------------------------------------------------------------------------------
	// levels and segments
	// -----------------------------------------------------------------------------------------

	[Fact]
	public void LevelsOpenByCompletedLevelsAndSegmentsByKeys()
	{
		TestGame.Start();
		ToLevels(1);
		// Level 1 opens with its segment; level 2 needs level 1; level 3 heads segment 2 (1 key).
		Assert.True(Shown("Level1Unlocked"));
		Assert.True(Shown("Level2Locked"));
		Assert.True(Shown("Level3Locked"));
		// Segment 2 costs 1 key and a fresh start has none, so the first click on its unlock
		// button changes nothing.
		Assert.Equal(1, Model.GetSegmentKeyPrice(1, 2));
		Assert.Equal("1", TextOf("Segment2Price"));
		Assert.False(Model.CanSegmentBeUnlockedAndBuyed(1, 2));
		TestGame.Run("button UnlockSegment2Button");
		Assert.False(Model.GetPlayerProgress().IsSegmentUnlocked(1, 2));

		// With one key the same button buys the segment. The key count drops back to 0,
		// segmentLockedObjects[1] is hidden, and level 3, which heads the segment, opens while
		// level 4 stays locked.
		Model.GetPlayerProgress().AddKeysDebug(1);
		Assert.True(Model.CanSegmentBeUnlockedAndBuyed(1, 2));
		TestGame.Run("button UnlockSegment2Button");
		Assert.True(Model.GetPlayerProgress().IsSegmentUnlocked(1, 2));
		Assert.Equal(0, Model.GetPlayerProgress().GetKeysCount());
		Assert.False(Menu.segmentLockedObjects[1].activeSelf);
		Assert.True(Shown("Level3Unlocked"));
		Assert.True(Shown("Level4Locked"));
		// Level 2 still needs level 1 completed, even with its segment open.
		Assert.False(Model.IsLevelUnlockedFromCurrentStage(2));

		// A completed level opens the next one of its segment.
		Model.GetPlayerProgress().DebugUnlockLevel(1, 1, false);
		Assert.True(Model.IsLevelUnlockedFromCurrentStage(2));
	}

	[Fact]
	public void LevelButtonOpensItsLevelAndTheMenuReturnsOnTheLevelScreen()
	{
		TestGame.Start();
		ToLevels(1);
		// Level 2 is still locked, so after 300 frames its button has built no Board. Level 1's
		// button builds one.
		TestGame.Run("button Level2Button", "frames 300");
		Assert.Null(TestGame.Find<Board>());
		TestGame.Run("button Level1Button", "frames 300");
		Assert.NotNull(TestGame.Find<Board>());
		Assert.Equal(1, Model.GetCurrentLevel());
		Assert.False(Model.IsCurrentStageTutorial());
		// Leaving a level through MainMenuButton lands on the levels panel, not the main menu. The
		// SoundButton check shows the menu still responds there.
		TestGame.Run("button MainMenuButton", "frames 300");
		Assert.Null(TestGame.Find<Board>());
		Assert.True(Menu.levelsPanel.activeSelf);
		TestGame.Run("button SoundButton");
		Assert.True(Menu.audioPanel.activeSelf);
	}

	[Fact]
	public void TutorialButtonOpensTheStagesTutorial()
	{
		TestGame.Start();
		ToLevels(1);
		TestGame.Run("button TutorialButton", "frames 300");
		Assert.NotNull(TestGame.Find<Board>());
		Assert.True(Model.IsCurrentStageTutorial());
		Assert.Equal("s1_t1", Model.GetCurrentLevelName());
	}

	[Fact]
	public void WinningTheLastOpenLevelReturnsToTheStagesWithTheSoundButtonOn()
	{
		TestGame.Start();
		// CheatUnlockAllLevelsButton completes every level, so level 4 of stage 1 can be opened
		// directly. The key and cell steps then solve it, and the next-level button returns to the
		// stages panel.
		TestGame.Run("button CheatUnlockAllLevelsButton");
		TestGame.OpenLevel(1, 4);
		TestGame.Run("key W", "cell 1 1", "key W", "cell 4 2", "key Q", "cell 0 2", "key Q", "cell 5 1", "frames 400",
			"button NextLevelWithoutBonusButton", "frames 400");
		Assert.True(Menu.stagesPanel.activeSelf);
		TestGame.Run("button SoundButton");
		Assert.True(Menu.audioPanel.activeSelf);
	}

	// -----------------------------------------------------------------------------------------
	// achievements
	// -----------------------------------------------------------------------------------------

	[Fact]
	public void AchievementsPanelShowsEachAchievementOnOrOff()
	{
		TestGame.Start();
		// Unlocking FIRST_KEY turns on only the second item. Sprites are placeholders named after
		// the requested path, so the names show which on/off image each item asked for.
		Model.UnlockAchievement(Achievements.AchievementType.FIRST_KEY);
		TestGame.Run("button AchievementsButton");
		Achievement[] items = Menu.achievementsPanel.GetComponentsInChildren<Achievement>();
		Assert.Equal("Achievements/achievement_off_1", items[0].image.sprite.name);
		Assert.Equal("Achievements/achievement_on_2", items[1].image.sprite.name);
		Assert.Equal("First Key", TextOf("Achievement2Name"));
		Assert.Equal("Win your first key.", TextOf("Achievement2Description"));
		// The online service stand-in reports no connection.
		Assert.False(Menu.onlineAchievementsButton.activeSelf);
		TestGame.Run("button AchievementsBackButton");
		Assert.True(Menu.mainMenuPanel.activeSelf);
	}

	// -----------------------------------------------------------------------------------------
	// audio, language, full screen
	// -----------------------------------------------------------------------------------------

	[Fact]
	public void AudioSettingsReachTheModelAndAreKeptAcrossStarts()
	{
		TestGame.Start();
		// The sliders set music to 0.3 and sound to 0.6, and the two on/off buttons switch both
		// off. By these assertions, AudioSource 0 is music and AudioSource 1 is sound.
		TestGame.Run("button SoundButton", "slider MusicSlider 0.3", "slider SoundSlider 0.6", "button MusicOnOffButton",
			"button SoundOnOffButton");
		AudioSource[] sources = Model.GetComponents<AudioSource>();
		Assert.Equal(0.3f, sources[0].volume, 3);
		Assert.Equal(0.6f, sources[1].volume, 3);
		Assert.False(Model.musicEnabled);
		Assert.False(Model.soundEnabled);
		Assert.True(Shown("MusicOnOffButtonOff"));
		TestGame.Run("button AudioBackButton");
		Assert.True(Menu.mainMenuPanel.activeSelf);

		// After a restart over the same saves, both switches and the music volume come back. The
		// sound slider exists only once the audio panel is opened.
		TestGame.Start(keepSaves: true);
		Assert.False(Model.musicEnabled);
		Assert.False(Model.soundEnabled);
		Assert.Equal(0.3f, Model.GetComponents<AudioSource>()[0].volume, 3);
		TestGame.Run("button SoundButton");
		Assert.Equal(0.6f, TestGame.Find<AudioSettingsScript>().soundVolumeSlider.value, 3);
	}

	[Fact]
	public void LanguageButtonChangesEveryTextAndIsKeptAcrossStarts()
	{
		TestGame.Start();
		// After choosing Polish, texts in the open languages panel and on the main menu both
		// change, and the choice survives a restart.
		TestGame.Run("button LanguagesButton", "button pl-PL");
		Assert.Equal("Wstecz", TextOf("LanguagesBackButtonLabel"));
		Assert.Equal("Klucze", TextOf("KeysLabel"));
		TestGame.Run("button LanguagesBackButton");
		Assert.Equal("Graj", TextOf("PlayButtonLabel"));
		TestGame.Start(keepSaves: true);
		Assert.Equal("Graj", TextOf("PlayButtonLabel"));
	}

	[Theory]
	[InlineData("Polish", "pl-PL", "Graj")]
	[InlineData("German", "en-US", "Play")]
	public void FirstStartFollowsTheSystemLanguageWhereSupported(string systemLanguage, string code, string play)
	{
		// GAME_SYSTEM_LANGUAGE sets the system language seen on the first start: Polish is taken
		// as pl-PL, and German falls back to en-US. The finally clears it so later tests in the
		// same process start without it.
		Environment.SetEnvironmentVariable("GAME_SYSTEM_LANGUAGE", systemLanguage);
		try
		{
			TestGame.Start();
			Assert.Equal(code, TestGame.Find<LocalizationManager>().GetSelectedLanguageCode());
			Assert.Equal(play, TextOf("PlayButtonLabel"));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SYSTEM_LANGUAGE", null);
		}
	}

	[Fact]
	public void FullScreenButtonSwitchesTheScreenModeAndItsLabel()
	{
		TestGame.Start();
		// The game starts full screen, and the button's label names the mode a click switches to,
		// so it reads "Windowed" while full screen.
		Assert.True(Screen.fullScreen);
		Assert.Equal("Windowed", TextOf("FullScreenButtonLabel"));
		TestGame.Run("button FullScreenButton");
		Assert.False(Screen.fullScreen);
		Assert.Equal("Full screen", TextOf("FullScreenButtonLabel"));
		TestGame.Run("button FullScreenButton");
		Assert.True(Screen.fullScreen);
		Assert.Equal("Windowed", TextOf("FullScreenButtonLabel"));
	}

	// -----------------------------------------------------------------------------------------
	// intro and outro
	// -----------------------------------------------------------------------------------------

	[Fact]
	public void IntroPlaysItsEventsAndEndsOnItsOwnBackInTheMainMenu()
	{
		TestGame.Start();
		// After 150 frames the intro has replaced the menu. Its voice plays on the model's second
		// AudioSource with a clip named after its text key, as the language stub names clips.
		TestGame.Run("button IntroButton", "frames 150");
		Assert.NotNull(TestGame.Find<IntroOrOutroScript>());
		Assert.Null(Menu);
		AudioSource voice = Model.GetComponents<AudioSource>()[1];
		Assert.Equal("INTRO_TEXT", voice.clip.name);
		Assert.True(voice.isPlaying);
		// 450 more frames run past the clip's end, so the intro returns to the menu by itself.
		TestGame.Run("frames 450");
		Assert.Null(TestGame.Find<IntroOrOutroScript>());
		Assert.True(Menu.mainMenuPanel.activeSelf);
	}

	[Theory]
	[InlineData("IntroButton", "key Escape")]
	[InlineData("OutroButton", "button SkipButton")]
	public void SkippingTheIntroOrOutroReturnsToTheMainMenu(string open, string skip)
	{
		TestGame.Start();
		// Well before the clip's own end (about 6.5 s after the cutscene starts).
		TestGame.Run("button " + open, "frames 120", skip, "frames 90");
		Assert.Null(TestGame.Find<IntroOrOutroScript>());
		Assert.True(Menu.mainMenuPanel.activeSelf);
	}

	// -----------------------------------------------------------------------------------------
	// debug buttons
	// -----------------------------------------------------------------------------------------

	[Fact]
	public void CheatButtonsChangeTheProgressAndRefreshTheScreens()
	{
		TestGame.Start();
		ToLevels(1);
		// CheatGiveKeysButton gives 50 keys, shown at once in KeyCount on the levels screen.
		TestGame.Run("button CheatGiveKeysButton");
		Assert.Equal("50", TextOf("KeyCount"));
		// UnlockAllButton opens segments 2 and 3 and level 4 without completing anything.
		TestGame.Run("button UnlockAllButton");
		Assert.False(Menu.segmentLockedObjects[1].activeSelf);
		Assert.False(Menu.segmentLockedObjects[2].activeSelf);
		Assert.True(Shown("Level4Unlocked"));
		// CheatUnlockAllLevelsButton then completes the levels with their keys, so stage 4 (index
		// 3) reads "100%" and is unlocked.
		TestGame.Run("button CheatUnlockAllLevelsButton");
		Assert.True(Shown("Level4Complete"));
		Assert.True(Shown("Level3KeyOn"));
		Assert.Equal("100%", Menu.stageProgressTexts[3].text);
		Assert.False(Menu.stageLockedObjects[3].activeSelf);
	}

	[Fact]
	public void FillMemoryKeepsANewTextureEveryFrame()
	{
		TestGame.Start();
		// GetTotalMemory(true) collects first, for a steady baseline. After 20 frames at least 20
		// × 4 MiB = 83,886,080 bytes must still be held, so each frame's texture is kept rather
		// than freed.
		long before = GC.GetTotalMemory(true);
		TestGame.Run("button CrashMemoryButton", "frames 20");
		Assert.True(GC.GetTotalMemory(false) - before >= 20L * 1024 * 1024 * 4);
	}

	[Fact]
	public void ResetSettingsForgetsTheChosenLanguage()
	{
		TestGame.Start();
		// ResetSettingsButton drops the saved language choice, so the next start over the same
		// saves shows the English "Play" again.
		TestGame.Run("button LanguagesButton", "button pl-PL", "button LanguagesBackButton", "button ResetSettingsButton");
		TestGame.Start(keepSaves: true);
		Assert.Equal("Play", TextOf("PlayButtonLabel"));
	}
}
