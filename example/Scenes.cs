/*
 * Builds the game's two scenes in code and registers each builder with SceneManager under its
 * index, so a scene's objects exist only once that index is loaded. The loading scene gets a
 * camera and a canvas whose LoadingScene component holds the splash image, the loading splash and
 * a colour list. The main scene creates the managers, fills ApplicationModel with stage data,
 * prefab paths and music, and hangs the UI under one canvas. The menu canvas receives per-stage
 * level counts that LevelsCounts reads from the stage XML resources while the scene is built.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The game's two scenes, built in code as the editor laid them out: 0 the loading scene with its
/// splashes, 1 the main scene with ApplicationModel, the canvases and the managers. Register also
/// builds the prefabs. The host and the tests start the game through Register and LoadScene(0).
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Sets the loop bounds in BuildMainScene and LevelsCounts and the length of the counts array,
	/// so every stage from 1 to this value needs a stageN text asset and a background path.
	/// </summary>
	public const int StagesCount = 4;
	public const int SegmentsPerStage = 3;
	/// <summary>
	/// Each use copies this array into a new list, so LocalizationManager and SupportedLanguages
	/// never share the array or each other's list.
	/// </summary>
	public static readonly string[] LanguageCodes = { "en-US", "pl-PL" };

	public static void Register()
	{
		// The player starts full screen, as FullScreenButtonScript expects.
		Screen.SetResolution(1280, 720, true);
		Prefabs.Register();
		SceneManager.RegisterScene(0, BuildLoadingScene);
		SceneManager.RegisterScene(1, BuildMainScene);
	}

	// -----------------------------------------------------------------------------------------
	// scene 0
	// -----------------------------------------------------------------------------------------

	public static void BuildLoadingScene()
	{
		// The camera is made first because its backgroundColor seeds every splash colour below.
		Camera camera = Make.Camera("LoadingCamera", null, new Vector3(0, 0, -10), 5);
		GameObject canvas = Make.Obj("LoadingCanvas");
		LoadingScene loading = canvas.AddComponent<LoadingScene>();
		loading.splash = Make.Add<Image>("Splash", canvas, false);
		loading.loadingSplash = Make.Obj("LoadingSplash", canvas, false);
		Make.Text("LoadingText", loading.loadingSplash, null, "Loading...");
		// One color per splash and one for the loading screen; more than any branding folder holds.
		loading.splashColors = canvas.AddComponent<SplashColors>();
		loading.splashColors.splashColors = new List<Color>();
		// Sixteen entries, each equal to the camera's background colour.
		for (int i = 0; i < 16; i++)
		{
			loading.splashColors.splashColors.Add(camera.backgroundColor);
		}
	}

	// -----------------------------------------------------------------------------------------
	// scene 1
	// -----------------------------------------------------------------------------------------

	public static void BuildMainScene()
	{
		Make.Add<CursorManager>("CursorManager");
		ScreenManager screenManager = Make.Add<ScreenManager>("ScreenManager");
		Make.Add<AudioManager>("AudioManager");
		LocalizationManager localizationManager = Make.Add<LocalizationManager>("LocalizationManager");
		// languageOrder and languageCodes are separate lists, so changing one leaves the other as
		// it is.
		localizationManager.languageOrder = new List<string>(LanguageCodes);
		localizationManager.supportedLanguages = localizationManager.gameObject.AddComponent<SupportedLanguages>();
		localizationManager.supportedLanguages.languageCodes = new List<string>(LanguageCodes);

		GameObject canvas = Make.Obj("Canvas");
		ApplicationModel model = Make.Add<ApplicationModel>("ApplicationModel");
		model.segmentsPerStage = SegmentsPerStage;
		model.stagesCount = StagesCount;
		// The PC and mobile fields get the same path, so either platform branch loads the same
		// prefab.
		model.menuPrefabPCFileName = model.menuPrefabMobileFileName = Prefabs.MenuPath;
		model.introPrefabPCFileName = model.introPrefabMobileFileName = Prefabs.IntroPath;
		model.outroPrefabPCFileName = model.outroPrefabMobileFileName = Prefabs.OutroPath;
		model.stagesNames = new List<string>();
		model.gameMusic = new List<AudioClip>();
		model.backgroundFilesPCFileName = new List<string>();
		// Stages count from 1 while list indices start at 0, so stage 1 gives "STAGE_NAME_1" at
		// index 0 of each of the three lists.
		for (int stage = 1; stage <= StagesCount; stage++)
		{
			model.stagesNames.Add("STAGE_NAME_" + stage);
			model.gameMusic.Add(Make.Clip("GameMusic" + stage));
			model.backgroundFilesPCFileName.Add(Prefabs.BackgroundPath(stage));
		}
		// This assigns the same list object rather than a copy, so later changes to either field
		// show in both.
		model.backgroundFilesMobileFileName = model.backgroundFilesPCFileName;
		model.gameBackgroundPosition = new Vector3(0, 0, 20);
		model.menuMusic = Make.Clip("MenuMusic");
		model.introMusic = Make.Clip("IntroMusic");
		model.outroMusic = Make.Clip("OutroMusic");
		model.useLowMemoryNotification = true;

		model.soundButton = Make.Obj("SoundButtonPanel", canvas);
		Make.Button("SoundButton", model.soundButton, () => model.SoundButtonClicked()).gameObject.AddComponent<ShowHideUIWithScaleAnimation>();

		KeyCounterScript keyCounter = Make.Add<KeyCounterScript>("KeyCounter", canvas);
		keyCounter.gameObject.AddComponent<ShowHideUIWithScaleAnimation>().hiddenOnStart = true;
		keyCounter.gameObject.AddComponent<Animator>();
		Make.Text("KeysLabel", keyCounter.gameObject, "KEYS");
		keyCounter.keyCountText = Make.Text("KeyCount", keyCounter.gameObject, null);

		model.achievementNotification = SceneUI.AchievementNotification(canvas);

		model.loadingScreen = Make.Obj("LoadingScreen", canvas, false);
		Make.Camera("LoadingScreenCamera", model.loadingScreen, new Vector3(0, 0, -10), 5, false);
		Make.Text("LoadingScreenText", model.loadingScreen, null, "Loading...").gameObject.AddComponent<BlinkingText>();

		model.gameCanvas = SceneUI.GameCanvas(canvas);
		// LevelsCounts runs while the scene is being built, so the stage resources are read before
		// the menu exists.
		model.menuCanvas = SceneUI.MenuCanvas(canvas, localizationManager, screenManager, LevelsCounts());
	}

	/// <summary>
	/// The number of levels of each stage, for the level buttons the level screen holds.
	/// </summary>
	private static int[] LevelsCounts()
	{
		// Stage n lands at index n - 1; with StagesCount 4, stage 4 fills counts[3].
		int[] counts = new int[StagesCount];
		for (int stage = 1; stage <= StagesCount; stage++)
		{
			// Resources.Load returns null when no asset has that name, and config.text then
			// throws, so every stage number needs its asset.
			TextAsset config = Resources.Load<TextAsset>("stage" + stage);
			StageData stageData = (StageData)new XmlSerializer(typeof(StageData)).Deserialize(new StringReader(config.text));
			counts[stage - 1] = stageData.GetLevelsCount();
		}
		return counts;
	}
}
