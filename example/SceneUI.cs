/*
 * Builds the game canvas, the menu canvas and the achievement notice under a given parent,
 * attaching each scene script and filling its fields with the objects created here. Every button
 * handler is a lambda that captures the canvas or script built in the same call, so it is wired
 * only after that component exists. Handlers on ApplicationModel find it with FindObjectOfType
 * when clicked. Panels made through Make.Panel or with active set to false start hidden. Make.Text
 * adds a Localization whenever the key is non-null, which is why some fields read it with
 * GetComponent and others add one themselves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The canvases of the main scene (game, menu, achievement notice) and the tutorial's objects,
/// with every Button wired to its handler as the scene would. Panels and buttons are named after
/// what they do; `button NAME` clicks them by those names.
/// </summary>
public static class SceneUI
{
	// -----------------------------------------------------------------------------------------
	// game canvas
	// -----------------------------------------------------------------------------------------

	public static GameCanvas GameCanvas(GameObject parent)
	{
		GameCanvas canvas = Make.Add<GameCanvas>("GameCanvas", parent);
		GameObject root = canvas.gameObject;

		canvas.gamePanel = Make.Obj("GamePanel", root);
		// Shown returns the button's GameObject, so the canvas keeps undo, skip-tutorial and hint
		// as GameObjects. Restart and main menu are given the scale animation but not stored.
		canvas.undoButton = Shown(Make.Button("UndoButton", canvas.gamePanel, () => canvas.UndoButtonPressed(), "GAME_UNDO"));
		Shown(Make.Button("RestartButton", canvas.gamePanel, () => canvas.RestartButtonClicked(), "GAME_RESTART"));
		Shown(Make.Button("MainMenuButton", canvas.gamePanel, () => canvas.MainMenuClicked(), "GAME_MENU"));
		canvas.skipTutorialButton = Shown(Make.Button("SkipTutorialButton", canvas.gamePanel, () => canvas.SkipTutorialButtonClicked(), "GAME_SKIP_TUTORIAL"));
		// Built without a label key, so Make.Button adds no label. The HintButtonLabel text below
		// is its only label and becomes hintButton.text.
		Button hint = Make.Button("HintButton", canvas.gamePanel, () => canvas.HintButtonClicked());
		canvas.hintButton = Shown(hint);
		HintButton hintButton = hint.gameObject.AddComponent<HintButton>();
		hintButton.button = hint;
		hintButton.image = hint.GetComponent<Image>();
		// The button scales itself: scaleObject is the hint button's own GameObject, and image is
		// the Image that Make.Button added.
		hintButton.scaleObject = hint.gameObject;
		hintButton.text = Make.Text("HintButtonLabel", hint.gameObject, "GAME_HINT");
		canvas.labelsPanel = Make.Obj("LabelsPanel", root);
		canvas.levelName = Make.Add<LevelNameScript>("LevelName", root);
		// A null key gives a fixed text with no Localization, unlike the keyed labels.
		canvas.levelName.text = Make.Text("LevelNameText", canvas.levelName.gameObject, null);
		canvas.stageText = Make.Text("StageText", root, null);

		// Make.Panel returns the inactive panel's Animator, with a localized title child. Its
		// buttons go under the Animator's GameObject.
		canvas.nextLevelQuestionPanel = Make.Panel("NextLevelQuestionPanel", root, "GAME_NEXT_LEVEL_QUESTION");
		Make.Button("ContinueLevelButton", canvas.nextLevelQuestionPanel.gameObject, () => canvas.ContinueLevelButtonClicked(), "GAME_CONTINUE");
		Make.Button("AcceptWinButton", canvas.nextLevelQuestionPanel.gameObject, () => canvas.AcceptWinWithoutBonusButtonClicked(), "GAME_ACCEPT_WIN");

		canvas.summaryWithoutKeyPanel = Make.Panel("SummaryWithoutKeyPanel", root, "GAME_LEVEL_COMPLETE");
		canvas.keyPadObject = Make.Obj("KeyPad", canvas.summaryWithoutKeyPanel.gameObject);
		Make.Text("KeyPadText", canvas.keyPadObject, "GAME_KEY_MISSED");
		// The out parameters write straight into the canvas fields, the PC button first and its
		// mobile twin second.
		NextLevelButtons(canvas, canvas.summaryWithoutKeyPanel.gameObject, "NextLevelWithoutBonusButton", out canvas.nextLevelWithoutBonusButton, out canvas.nextLevelWithoutBonusButtonMobile);
		canvas.summaryWithKeyPanel = Make.Panel("SummaryWithKeyPanel", root, "GAME_LEVEL_COMPLETE_WITH_KEY");
		NextLevelButtons(canvas, canvas.summaryWithKeyPanel.gameObject, "NextLevelWithBonusButton", out canvas.nextLevelWithBonusButton, out canvas.nextLevelWithBonusButtonMobile);

		// A null title key means no title child; the panel's text comes from Voiced instead.
		canvas.summaryAreaCompletedWithoutKeyPanel = Make.Panel("AreaCompletedWithoutKeyPanel", root, null);
		Voiced("AreaCompletedWithoutKeyText", canvas.summaryAreaCompletedWithoutKeyPanel.gameObject, "GAME_AREA_COMPLETED");
		Make.Button("CompleteAreaWithoutKeysButton", canvas.summaryAreaCompletedWithoutKeyPanel.gameObject, () => canvas.CompleteAreaWithoutKeysClicked(), "GAME_OK");
		canvas.summaryAreaCompletedWithKeyPanel = Make.Panel("AreaCompletedWithKeyPanel", root, null);
		Voiced("AreaCompletedWithKeyText", canvas.summaryAreaCompletedWithKeyPanel.gameObject, "GAME_AREA_COMPLETED_WITH_KEYS");
		Make.Button("CompleteAreaWithKeysButton", canvas.summaryAreaCompletedWithKeyPanel.gameObject, () => canvas.CompleteAreaWithKeysClicked(), "GAME_OK");

		canvas.unlockSegmentQuestion = Make.Panel("UnlockSegmentPanel", root, null);
		// The key is non-null, so Make.Text has already added the Localization that GetComponent
		// returns.
		canvas.unlockSegmentText = Make.Text("UnlockSegmentText", canvas.unlockSegmentQuestion.gameObject, "GAME_UNLOCK_SEGMENT").GetComponent<Localization>();
		canvas.unlockSegmentPriceText = Make.Text("UnlockSegmentPrice", canvas.unlockSegmentQuestion.gameObject, null);
		Make.Button("UnlockSegmentButton", canvas.unlockSegmentQuestion.gameObject, () => canvas.NextSegmentUnlockClicked(), "GAME_UNLOCK");
		Make.Button("UnlockSegmentMenuButton", canvas.unlockSegmentQuestion.gameObject, () => canvas.MainMenuClicked(), "GAME_MENU");

		canvas.notEnoughtKeysMessage = Make.Panel("NotEnoughKeysPanel", root, null);
		canvas.notEnoughtKeysText = Make.Text("NotEnoughKeysText", canvas.notEnoughtKeysMessage.gameObject, "GAME_NOT_ENOUGH_KEYS").GetComponent<Localization>();
		Make.Button("NotEnoughKeysMenuButton", canvas.notEnoughtKeysMessage.gameObject, () => canvas.MainMenuClicked(), "GAME_MENU");

		canvas.newStageUnlockQuestion = Make.Panel("NewStagePanel", root, "GAME_NEW_AREA_UNLOCKED");
		// Here the key is null, so Make.Text added no Localization, and this AddComponent gives
		// the object its only one.
		canvas.newAreaNameText = Make.Text("NewAreaName", canvas.newStageUnlockQuestion.gameObject, null).gameObject.AddComponent<Localization>();
		Make.Button("StayInStageButton", canvas.newStageUnlockQuestion.gameObject, () => canvas.PlayerStayInThisStage(), "GAME_STAY");
		// Looked up at click time, like the other ApplicationModel handlers.
		Make.Button("GoToStagesButton", canvas.newStageUnlockQuestion.gameObject, () => Object.FindObjectOfType<ApplicationModel>().GoToStageSelectFromGame(), "GAME_GO_TO_AREAS");

		canvas.rateMePanel = Make.Panel("RateMePanel", root, "GAME_RATE_ME");
		Make.Button("RateMeButton", canvas.rateMePanel.gameObject, () => Object.FindObjectOfType<ApplicationModel>().RateMeClicked(), "GAME_RATE");
		Make.Button("RateMeCloseButton", canvas.rateMePanel.gameObject, () => canvas.RateMeClose(), "GAME_LATER");

		// Added with Make.Add, so unlike the panels this animator starts active.
		canvas.newSegmentUnlockedAnimation = Make.Add<Animator>("NewSegmentUnlocked", root);

		// AudioPanel returns the panel active. It is switched off here so that it starts hidden,
		// as the menu canvas does with its own copy.
		canvas.audioPanel = AudioPanel(root, () => canvas.BackFromAudioPanelClicked());
		canvas.audioPanel.SetActive(false);

		canvas.storyPanel = Make.Obj("StoryPanel", root);
		canvas.storyAvatar = Make.Add<Animator>("StoryAvatar", canvas.storyPanel);
		Text storyText = Make.Text("StoryText", canvas.storyAvatar.gameObject, null);
		// The story text and the play button both start hidden through hiddenOnStart. The text
		// also gets a MachineWriter and, since its key is null, a Localization added by hand that
		// becomes storyAvatarText.
		storyText.gameObject.AddComponent<ShowHideUIWithScaleAnimation>().hiddenOnStart = true;
		storyText.gameObject.AddComponent<MachineWriter>();
		canvas.storyAvatarText = storyText.gameObject.AddComponent<Localization>();
		canvas.storyPlayButton = Make.Button("StoryPlayButton", canvas.storyPanel, () => canvas.StoryPlayButtonPressed(), "GAME_PLAY").gameObject;
		canvas.storyPlayButton.AddComponent<ShowHideUIWithScaleAnimation>().hiddenOnStart = true;
		return canvas;
	}

	/// <summary>
	/// Marks a game panel element as shown and hidden by scaling.
	/// </summary>
	private static GameObject Shown(Button button)
	{
		// hiddenOnStart is not set here, so these game buttons keep the component's default.
		button.gameObject.AddComponent<ShowHideUIWithScaleAnimation>();
		return button.gameObject;
	}

	/// <summary>
	/// A panel text whose voice plays when the panel opens.
	/// </summary>
	private static void Voiced(string name, GameObject parent, string key)
	{
		// The key is non-null, so the text carries both a Localization and the Voice on the same
		// object.
		Make.Text(name, parent, key).gameObject.AddComponent<Voice>();
	}

	/// <summary>
	/// The PC next level button and its mobile twin, which hides itself on PC.
	/// </summary>
	private static void NextLevelButtons(GameCanvas canvas, GameObject panel, string name, out Button button, out Button mobileButton)
	{
		// Both buttons share one handler, so whichever one the platform leaves visible does the
		// same thing. Their names are the given name and the same name followed by "Mobile".
		button = Make.Button(name, panel, () => canvas.NextLevelClicked(), "GAME_NEXT_LEVEL");
		mobileButton = Make.Button(name + "Mobile", panel, () => canvas.NextLevelClicked(), "GAME_NEXT_LEVEL");
		mobileButton.gameObject.AddComponent<HideOnPlatformScript>().hideOn = HideOnPlatformScript.HideOn.PC;
	}

	/// <summary>
	/// Volume sliders and on/off buttons for music and sounds, and a back button.
	/// </summary>
	private static GameObject AudioPanel(GameObject parent, UnityEngine.Events.UnityAction back)
	{
		GameObject panel = Make.Obj("AudioPanel", parent);
		AudioSettingsScript settings = panel.AddComponent<AudioSettingsScript>();
		Make.Text("AudioTitle", panel, "MENU_AUDIO").gameObject.AddComponent<ShowHideUIWithScaleAnimation>();
		settings.musicVolumeSlider = Make.Add<Slider>("MusicSlider", panel);
		// Changing Slider.value raises onValueChanged, so `slider MusicSlider 0.5` reaches
		// SetMusicVolume through this listener.
		settings.musicVolumeSlider.onValueChanged.AddListener(settings.SetMusicVolume);
		settings.soundVolumeSlider = Make.Add<Slider>("SoundSlider", panel);
		settings.soundVolumeSlider.onValueChanged.AddListener(settings.SetSoundVolume);
		// true marks the music button and false the sound button; SoundButton stores this in
		// musicButton.
		settings.musicVolumeButton = SoundButton("MusicOnOffButton", panel, true);
		settings.soundVolumeButton = SoundButton("SoundOnOffButton", panel, false);
		// back is the calling canvas's own handler, so the game and menu copies of this panel
		// return to different places.
		Make.Button("AudioBackButton", panel, back, "MENU_BACK").gameObject.AddComponent<ShowHideUIWithScaleAnimation>();
		return panel;
	}

	private static SoundSettingsButton SoundButton(string name, GameObject parent, bool music)
	{
		// No handler at creation: the listener is added below, once the SoundSettingsButton it
		// calls exists.
		Button button = Make.Button(name, parent, null, music ? "MENU_MUSIC" : "MENU_SOUNDS");
		SoundSettingsButton soundButton = button.gameObject.AddComponent<SoundSettingsButton>();
		soundButton.musicButton = music;
		// The on and off states are localized texts, stored as GameObjects in the image fields.
		soundButton.onImage = Make.Text(name + "On", button.gameObject, "MENU_ON").gameObject;
		soundButton.offImage = Make.Text(name + "Off", button.gameObject, "MENU_OFF").gameObject;
		button.onClick.AddListener(() => soundButton.ButtonClicked());
		return soundButton;
	}

	// -----------------------------------------------------------------------------------------
	// menu canvas
	// -----------------------------------------------------------------------------------------

	public static MenuCanvas MenuCanvas(GameObject parent, LocalizationManager localizationManager, ScreenManager screenManager, int[] levelsCounts)
	{
		MenuCanvas canvas = Make.Add<MenuCanvas>("MenuCanvas", parent);
		GameObject root = canvas.gameObject;

		// Every menu panel is built inactive, and this method shows none of them.
		canvas.mainMenuPanel = Make.Obj("MainMenuPanel", root, false);
		Make.Text("GameTitle", canvas.mainMenuPanel, "MENU_TITLE");
		Make.Button("PlayButton", canvas.mainMenuPanel, () => canvas.PlayClicked(), "MENU_PLAY");
		Make.Button("AchievementsButton", canvas.mainMenuPanel, () => canvas.AchievementsClicked(), "MENU_ACHIEVEMENTS");
		Make.Button("LanguagesButton", canvas.mainMenuPanel, () => canvas.LanguagesClicked(), "MENU_LANGUAGE");
		Make.Button("IntroButton", canvas.mainMenuPanel, () => canvas.IntroClicked(), "MENU_INTRO");
		Make.Button("OutroButton", canvas.mainMenuPanel, () => canvas.OutroClicked(), "MENU_OUTRO");
		// Again a null handler; the listener is added after FullScreenButtonScript is attached.
		Button fullScreen = Make.Button("FullScreenButton", canvas.mainMenuPanel, null, "MENU_WINDOWED");
		FullScreenButtonScript fullScreenScript = fullScreen.gameObject.AddComponent<FullScreenButtonScript>();
		fullScreenScript.screenManager = screenManager;
		// Finds the label's Localization, the one Make.Button made from MENU_WINDOWED. The
		// argument true also searches inactive children.
		fullScreenScript.localization = fullScreen.GetComponentInChildren<Localization>(true);
		fullScreen.onClick.AddListener(() => fullScreenScript.ButtonClicked());
		fullScreen.gameObject.AddComponent<HideOnPlatformScript>().hideOn = HideOnPlatformScript.HideOn.Mobile;

		canvas.stagesPanel = Make.Obj("StagesPanel", root, false);
		Make.Text("StagesTitle", canvas.stagesPanel, "MENU_CHOOSE_AREA");
		canvas.stageProgressTexts = new List<Text>();
		canvas.stageLockedObjects = new List<GameObject>();
		canvas.stageUnlockAnimations = new List<Animator>();
		for (int stage = 1; stage <= Scenes.StagesCount; stage++)
		{
			// A per-iteration copy: the lambda captures stageNumber rather than the shared for
			// variable, which would read StagesCount + 1 by the time any button is clicked. Stage
			// 2's button therefore calls StageButtonClicked(2).
			int stageNumber = stage;
			Button stageButton = Make.Button("Stage" + stage + "Button", canvas.stagesPanel, () => canvas.StageButtonClicked(stageNumber), "STAGE_NAME_" + stage);
			// The three lists are indexed by stage - 1, in the order the buttons are built.
			canvas.stageProgressTexts.Add(Make.Text("Stage" + stage + "Progress", stageButton.gameObject, null));
			GameObject locked = Make.Obj("Stage" + stage + "Locked", stageButton.gameObject);
			Make.Text("Stage" + stage + "LockedText", locked, "MENU_LOCKED");
			canvas.stageLockedObjects.Add(locked);
			canvas.stageUnlockAnimations.Add(Make.Add<Animator>("Stage" + stage + "Unlocked", stageButton.gameObject));
		}
		Make.Button("StagesBackButton", canvas.stagesPanel, () => canvas.StagesBackClicked(), "MENU_BACK");

		canvas.levelsPanel = Make.Obj("LevelsPanel", root, false);
		canvas.stageLevelButtons = new List<GameObject>();
		for (int stage = 1; stage <= Scenes.StagesCount; stage++)
		{
			GameObject levels = Make.Obj("Stage" + stage + "Levels", canvas.levelsPanel);
			Make.Text("Stage" + stage + "LevelsTitle", levels, "STAGE_NAME_" + stage);
			// levelsCounts holds one count per stage, read at index stage - 1, so it needs at
			// least StagesCount entries. Level numbers restart at 1 in each stage, so
			// "Level1Button" exists once per stage, and `button Level1Button` takes the first
			// interactable, enabled match that FindButton meets.
			for (int level = 1; level <= levelsCounts[stage - 1]; level++)
			{
				LevelButton(canvas, levels, level);
			}
			canvas.stageLevelButtons.Add(levels);
		}
		canvas.segmentLockedObjects = new List<GameObject>();
		canvas.segmentPriceTexts = new List<Text>();
		for (int segment = 1; segment <= Scenes.SegmentsPerStage; segment++)
		{
			// The same per-iteration copy as stageNumber, so segment 3's button calls
			// UnlockSegmentClicked(3).
			int segmentNumber = segment;
			GameObject locked = Make.Obj("Segment" + segment + "Locked", canvas.levelsPanel);
			// The segment number, for example "3", is given to the Localization as its values for
			// the MENU_SEGMENT_LOCKED text.
			Make.Text("Segment" + segment + "LockedText", locked, "MENU_SEGMENT_LOCKED").GetComponent<Localization>().values = new[] { segment.ToString() };
			canvas.segmentPriceTexts.Add(Make.Text("Segment" + segment + "Price", locked, null));
			Make.Button("UnlockSegment" + segment + "Button", locked, () => canvas.UnlockSegmentClicked(segmentNumber), "MENU_UNLOCK");
			canvas.segmentLockedObjects.Add(locked);
		}
		Make.Button("TutorialButton", canvas.levelsPanel, () => canvas.TutorialClicked(), "MENU_TUTORIAL");
		Make.Button("LevelsBackButton", canvas.levelsPanel, () => canvas.LevelsBackClicked(), "MENU_BACK");

		canvas.achievementsPanel = Make.Obj("AchievementsPanel", root, false);
		Make.Text("AchievementsTitle", canvas.achievementsPanel, "MENU_ACHIEVEMENTS");
		// One item per AchievementType below ACHIEVEMENTS_COUNT, which serves as the count.
		for (int type = 0; type < (int)Achievements.AchievementType.ACHIEVEMENTS_COUNT; type++)
		{
			AchievementItem(canvas.achievementsPanel, (Achievements.AchievementType)type);
		}
		canvas.onlineAchievementsButton = Make.Button("OnlineAchievementsButton", canvas.achievementsPanel, () => Object.FindObjectOfType<ApplicationModel>().OnlineAchievementsButtonClicked(), "MENU_ONLINE_ACHIEVEMENTS").gameObject;
		Make.Button("AchievementsBackButton", canvas.achievementsPanel, () => canvas.AchievementsBackClicked(), "MENU_BACK");

		canvas.languagePanel = Make.Obj("LanguagePanel", root, false);
		Make.Text("LanguageTitle", canvas.languagePanel, "MENU_LANGUAGE");
		LanguagePanelScript languages = canvas.languagePanel.AddComponent<LanguagePanelScript>();
		languages.localizationManager = localizationManager;
		// The array length follows Scenes.LanguageCodes, and index i keeps the buttons in the same
		// order as the codes.
		languages.languageButtons = new LanguageButton[Scenes.LanguageCodes.Length];
		for (int i = 0; i < Scenes.LanguageCodes.Length; i++)
		{
			string code = Scenes.LanguageCodes[i];
			// The button is named by the language code itself. Its off and on texts show the code
			// plain and in brackets.
			Button button = Make.Button(code, canvas.languagePanel, null);
			LanguageButton languageButton = button.gameObject.AddComponent<LanguageButton>();
			languageButton.languages = languages;
			languageButton.languageCode = code;
			languageButton.offImage = Make.Add<Image>(code + "Off", button.gameObject);
			Make.Text(code + "OffText", languageButton.offImage.gameObject, null, code);
			languageButton.onImage = Make.Add<Image>(code + "On", button.gameObject);
			Make.Text(code + "OnText", languageButton.onImage.gameObject, null, "[" + code + "]");
			// languageButton is declared inside the loop body, so each lambda captures its own.
			button.onClick.AddListener(() => languageButton.OnClicked());
			languages.languageButtons[i] = languageButton;
		}
		Make.Button("LanguagesBackButton", canvas.languagePanel, () => canvas.LanguagesBackClicked(), "MENU_BACK");

		canvas.audioPanel = AudioPanel(root, () => canvas.AudioBackClicked());
		canvas.audioPanel.SetActive(false);

		// Debug buttons, on every menu screen. UnlockAllButtonClicked leaves the refresh to the
		// button's other listeners.
		GameObject debug = Make.Obj("DebugButtons", root);
		DebugButton("CheatUnlockAllLevelsButton", debug, "Debug: unlock all levels", () => Model().CheatUnlockAllLevels());
		DebugButton("CheatGiveKeysButton", debug, "Debug: give 50 keys", () => Model().CheatGiveKeys());
		Button unlockAll = DebugButton("UnlockAllButton", debug, "Debug: unlock all segments", () => Model().UnlockAllButtonClicked());
		// A UnityEvent calls its listeners in the order they were added, so the model's
		// UnlockAllButtonClicked runs before both refreshes.
		unlockAll.onClick.AddListener(() => canvas._UpdateLevelsAndSegmentsPanelForCheats());
		unlockAll.onClick.AddListener(() => canvas._UpdateStagesPanelForCheats());
		DebugButton("ResetSettingsButton", debug, "Debug: reset settings", () => Model().ResetSettings());
		DebugButton("CrashMemoryButton", debug, "Debug: fill memory", () => Model().CrashMemoryClicked());
		return canvas;
	}

	private static ApplicationModel Model()
	{
		// Looked up on every call, so the debug handlers reach whichever ApplicationModel exists
		// when they are clicked.
		return Object.FindObjectOfType<ApplicationModel>();
	}

	private static Button DebugButton(string name, GameObject parent, string label, UnityEngine.Events.UnityAction onClick)
	{
		// No label key, so Make.Button makes no label. The fixed-text label below uses the same
		// name + "Label" naming.
		Button button = Make.Button(name, parent, onClick);
		Make.Text(name + "Label", button.gameObject, null, label);
		return button;
	}

	/// <summary>
	/// A level button with its state images: locked, unlocked, complete and the key won or not.
	/// </summary>
	private static void LevelButton(MenuCanvas canvas, GameObject parent, int level)
	{
		// Null handler and no label: the LevelButtonScript is attached first, and the listener
		// that calls it is added after.
		Button button = Make.Button("Level" + level + "Button", parent, null, null);
		LevelButtonScript levelButton = button.gameObject.AddComponent<LevelButtonScript>();
		// levelNumber is the level's number within its stage, from 1 to that stage's count.
		levelButton.levelNumber = level;
		levelButton.menuCanvas = canvas;
		Make.Text("Level" + level + "Number", button.gameObject, null, "Level " + level);
		// Each state is a fixed, unlocalized text, kept as a GameObject.
		levelButton.levelLockedImage = Make.Text("Level" + level + "Locked", button.gameObject, null, "locked").gameObject;
		levelButton.levelUnlockImage = Make.Text("Level" + level + "Unlocked", button.gameObject, null, "open").gameObject;
		levelButton.levelCompleteImage = Make.Text("Level" + level + "Complete", button.gameObject, null, "complete").gameObject;
		levelButton.keyOff = Make.Text("Level" + level + "KeyOff", button.gameObject, null, "key to win").gameObject;
		levelButton.keyOn = Make.Text("Level" + level + "KeyOn", button.gameObject, null, "key won").gameObject;
		button.onClick.AddListener(() => levelButton.OnButtonClicked());
	}

	private static void AchievementItem(GameObject parent, Achievements.AchievementType type)
	{
		// Named from 1, so type 0 becomes Achievement1.
		GameObject item = Make.Obj("Achievement" + ((int)type + 1), parent);
		Achievement achievement = item.AddComponent<Achievement>();
		achievement.achievementType = type;
		achievement.nameKeyBase = "ACHIEVEMENT_NAME_";
		achievement.descriptionKeyBase = "ACHIEVEMENT_DESC_";
		// Make.Text adds a Localization for any non-null key, so GetComponent finds one for both
		// the name and the description.
		achievement.names = new List<Localization> { Make.Text(item.name + "Name", item, "").GetComponent<Localization>() };
		achievement.description = Make.Text(item.name + "Description", item, "").GetComponent<Localization>();
		achievement.imageOnFileNamePrefix = "Achievements/achievement_on_";
		achievement.imageOffFileNamePrefix = "Achievements/achievement_off_";
		achievement.imageOnFileNamePostfix = achievement.imageOffFileNamePostfix = "";
		// The Image goes on the item itself, not on a child.
		achievement.image = item.AddComponent<Image>();
	}

	// -----------------------------------------------------------------------------------------
	// achievement notice
	// -----------------------------------------------------------------------------------------

	public static AchievementNotification AchievementNotification(GameObject parent)
	{
		AchievementNotification notification = Make.Add<AchievementNotification>("AchievementNotification", parent);
		notification.nameKeyBase = "ACHIEVEMENT_NAME_";
		notification.descriptionKeyBase = "ACHIEVEMENT_DESC_";
		// The panel starts inactive, and the notification's title, name and description texts sit
		// inside it.
		notification.panel = Make.Obj("AchievementNotificationPanel", notification.gameObject, false);
		Make.Text("AchievementUnlockedTitle", notification.panel, "ACHIEVEMENT_UNLOCKED");
		// As with the achievement items, the non-null key makes Make.Text add the Localization
		// read here.
		notification.nameText = Make.Text("AchievementNotificationName", notification.panel, "").GetComponent<Localization>();
		notification.descriptionText = Make.Text("AchievementNotificationDescription", notification.panel, "").GetComponent<Localization>();
		return notification;
	}
}
