/*
 * Builds every prefab hierarchy the scripts expect in code, and passes each root to Make.Prefab
 * under a path, all from the single entry point Register. Game wires its toolbar, board and
 * tutorial to each other, so it creates them in dependency order. The tutorial comes first. The
 * toolbar follows, with its slot, detonator, counter and key icon prefabs. Then comes the board,
 * which reuses the toolbar's detonator prefab and sound. The tutorial's back-references are filled
 * last. Each helper builder registers its own sub-prefab before returning it, so pieces and
 * effects are registered before the Game root that refers to them.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The prefabs the scripts load or get through inspector fields: the Game (board, toolbar, camera,
/// tutorial and the pieces), the menu, the intro and outro, and one background per stage. Built
/// once and taken out of the scene as assets.
/// </summary>
public static class Prefabs
{
	public const string GamePath = "Game";
	public const string MenuPath = "Menu";
	public const string IntroPath = "Intro";
	public const string OutroPath = "Outro";

	/// <summary>
	/// Stage numbers start at 1, so stage 3 maps to "Backgrounds/Stage3". Register builds its paths
	/// with this same method, so callers that load a background share one format with it.
	/// </summary>
	public static string BackgroundPath(int stage)
	{
		return "Backgrounds/Stage" + stage;
	}

	public static void Register()
	{
		// Builds one background per stage, 1 through Scenes.StagesCount inclusive, each an empty
		// sprite object registered under BackgroundPath(stage).
		for (int stage = 1; stage <= Scenes.StagesCount; stage++)
		{
			GameObject background = Make.Obj("BackgroundStage" + stage);
			background.AddComponent<SpriteRenderer>();
			Make.Prefab(BackgroundPath(stage), background);
		}
		// Game and Menu take no arguments. The intro and outro share one builder and differ only
		// in object name and in the localization key that their text and voice use.
		Make.Prefab(GamePath, Game());
		Make.Prefab(MenuPath, Menu());
		Make.Prefab(IntroPath, IntroOrOutro("Intro", "INTRO_TEXT"));
		Make.Prefab(OutroPath, IntroOrOutro("Outro", "OUTRO_TEXT"));
	}

	// -----------------------------------------------------------------------------------------
	// game
	// -----------------------------------------------------------------------------------------

	private static GameObject Game()
	{
		GameObject root = Make.Obj("Game");
		Game game = root.AddComponent<Game>();

		// Make.Camera tags this camera MainCamera and adds SpellKeeperBloom. It sits at z -10, 20
		// units in front of the skip area at z 10.
		Camera camera = Make.Camera("GameCamera", root, new Vector3(0, 0, -10), 5);
		camera.gameObject.AddComponent<GameCamera>();
		camera.gameObject.AddComponent<ScreenCircleScript>();

		// Created first because the toolbar and the board both keep a reference to it. Its own
		// board and toolbar fields are filled at the end, once those exist.
		Tutorial tutorial = Make.Add<Tutorial>("Tutorial", root);
		GameObject tutorialCanvas = Make.Obj("TutorialCanvas", root);
		tutorial.avatar = Make.Obj("TutorialAvatar", tutorialCanvas, false);
		// Make.Text adds a Localization only for a non-null key, so passing a key here is what
		// lets GetComponent<Localization> find one.
		tutorial.avatarText = Make.Text("TutorialText", tutorial.avatar, "").GetComponent<Localization>();
		// No click handler is wired here. Only the label gets a key, and the button starts
		// inactive.
		tutorial.playButton = Make.Button("TutorialPlayButton", tutorial.avatar, null, "GAME_PLAY", false);

		// Behind every piece: a press on the empty screen, or a board piece dropped there.
		SkipAnimationArea skipArea = Make.Add<SkipAnimationArea>("SkipAnimationArea", root);
		skipArea.transform.position = new Vector3(0, 0, 10);
		// 200 by 200 units is far larger than the 10 by 10 board of one-unit cells, so the area
		// also covers the screen around the board.
		skipArea.gameObject.AddComponent<BoxCollider>().size = new Vector3(200, 200, 0.1f);

		// One key icon prefab, shared: the toolbar and the detonator prefab both hold this same
		// object as keyInfoPrefab.
		GameObject keyIcon = KeyIcon();
		ToolbarScript toolbar = Make.Add<ToolbarScript>("Toolbar", root);
		toolbar.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0.1f);
		toolbar.game = game;
		toolbar.tutorial = tutorial;
		toolbar.useBackground = true;
		toolbar.minimumWidth = 1.4f;
		toolbar.minimumHeight = 1.4f;
		toolbar.minimumElementsOffset = 0.2f;
		// Each background sprite is its own inactive child of the toolbar.
		toolbar.background = Make.Add<SpriteRenderer>("ToolbarBackground", toolbar.gameObject, false);
		toolbar.backgroundTop = Make.Add<SpriteRenderer>("ToolbarBackgroundTop", toolbar.gameObject, false);
		toolbar.backgroundBottom = Make.Add<SpriteRenderer>("ToolbarBackgroundBottom", toolbar.gameObject, false);
		toolbar.backgroundTop.size = toolbar.backgroundBottom.size = new Vector2(1, 0.25f);
		toolbar.backgroundSideMargin = 0.1f;
		toolbar.addDetonatorSound = Make.Clip("AddDetonator");
		// The slot, detonator and counter builders each register their own prefab before it is
		// stored here.
		toolbar.slotPrefab = Slot();
		toolbar.detonatorPrefab = Detonator(keyIcon);
		toolbar.detonatorCounterPrefab = Counter();
		toolbar.keyInfoPrefab = keyIcon;
		toolbar.counterOffsetX = toolbar.counterOffsetY = 0.35f;
		toolbar.keyInfoOffsetX = 0.35f;
		toolbar.keyInfoOffsetY = -0.35f;

		Board board = Make.Add<Board>("Board", root);
		board.game = game;
		board.tutorial = tutorial;
		board.toolbar = toolbar;
		board.buildingPhaseTime = 0.5f;
		board.buildingEffectAmplitude = 0.3f;
		board.buildingParamTimeRange = 0.5f;
		board.buildingParamA = 1f;
		board.buildingParamARange = 0.5f;
		board.buildingParamB = 1f;
		board.buildingParamBRange = 0.5f;
		// Chained assignments give a 10 by 10 grid of 1 by 1 cells.
		board.width = board.height = 10;
		board.cellWidth = board.cellHeight = 1;
		board.minCameraSize = 8;
		board.maxCameraSize = 30;
		board.topBorderSize = 1;
		board.sideBorderSize = 1;
		// The summaries open once the board has hidden itself.
		board.hideBoardBeforeSummary = true;
		board.lightPropagationTime = 0.1f;
		board.delayBetweanLightningAndEffect = 0.1f;
		board.stageTextShowingHidingTime = 0.5f;
		board.stageTextShowTime = 1.5f;
		// One chained assignment gives all three toolbar distance factors the value 0.1.
		board.toolbarDistanceFromLeftFactor = board.toolbarDistanceFromBottomFactor = board.toolbarDistanceFromBottomFactorInTutorial = 0.1f;
		board.emptyFieldFiles = new List<GameObject>();
		board.minePrefab = new List<GameObject>();
		board.blockerFiles = new List<GameObject>();
		// The three lists are indexed by stage - 1. For example, stage 2's mine is minePrefab[1],
		// registered as "Pieces/Mine2".
		for (int stage = 1; stage <= Scenes.StagesCount; stage++)
		{
			board.emptyFieldFiles.Add(Piece<EmptyFieldScript>("EmptyField" + stage));
			board.minePrefab.Add(Piece<MineScript>("Mine" + stage));
			board.blockerFiles.Add(Piece<BlockerScript>("Blocker" + stage));
		}
		board.starPrefab = Piece<StarScript>("Star");
		board.gatePrefab = Piece<GateScript>("Gate");
		board.stayAliverPrefab = Piece<StayAliverScript>("StayAliver");
		// The board reuses the toolbar's detonator prefab rather than building a second one, so
		// both refer to the object registered under "Pieces/Detonator".
		board.detonatorPrefab = toolbar.detonatorPrefab;
		// Where a circle sits on an arrow detonator's arrows, around the cell's centre.
		GameObject arrows = Make.Obj("DetonatorArrows", board.gameObject, false);
		board.detonatorLeftArrow = Make.Obj("LeftArrow", arrows);
		board.detonatorLeftArrow.transform.localPosition = new Vector3(-0.4f, 0, 0);
		board.detonatorRightArrow = Make.Obj("RightArrow", arrows);
		board.detonatorRightArrow.transform.localPosition = new Vector3(0.4f, 0, 0);
		board.detonatorUpArrow = Make.Obj("UpArrow", arrows);
		board.detonatorUpArrow.transform.localPosition = new Vector3(0, 0.4f, 0);
		board.detonatorDownArrow = Make.Obj("DownArrow", arrows);
		board.detonatorDownArrow.transform.localPosition = new Vector3(0, -0.4f, 0);
		// Both platform fields point at one prefab, so the MoveSpeed set on the next line holds
		// for PC and mobile alike.
		board.keyStrikeEffectPC = board.keyStrikeEffectMobile = Effect("KeyStrikeEffect");
		board.keyStrikeEffectPC.GetComponent<EffectSettings>().MoveSpeed = 8;
		board.startSound = Make.Clip("Start");
		board.startHidingSound = Make.Clip("StartHiding");
		board.keyStrikeSound = Make.Clip("KeyStrike");
		board.segmentUnlockSound = Make.Clip("SegmentUnlock");
		board.levelCompleteWithKeySound = Make.Clip("LevelCompleteWithKey");
		board.levelCompleteWithoutKeySound = Make.Clip("LevelCompleteWithoutKey");
		// This is the same clip object the toolbar already loaded, not a second Resources load.
		board.addDetonatorSound = toolbar.addDetonatorSound;
		board.hintSound = Make.Clip("Hint");
		board.hintLoadedSound = Make.Clip("HintLoaded");
		board.hintNotLoadedYetSound = Make.Clip("HintNotLoadedYet");
		// Filled last, once the board and toolbar exist, closing the references in both
		// directions.
		tutorial.board = board;
		tutorial.toolbar = toolbar;
		return root;
	}

	/// <summary>
	/// A grid piece: its script, a one-cell collider and the Animator its light runs through.
	/// </summary>
	private static GameObject Piece<T>(string name) where T : BoardPiece
	{
		GameObject piece = Make.Obj(name);
		piece.AddComponent<T>();
		piece.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0.1f);
		piece.AddComponent<Animator>();
		piece.AddComponent<SpriteRenderer>();
		// Registered under "Pieces/" plus the name, so Piece<StarScript>("Star") gives
		// "Pieces/Star". Its collider is one cell, matching the board's 1 by 1 cells.
		return Make.Prefab("Pieces/" + name, piece);
	}

	/// <summary>
	/// The detonator: one visual child per type, direction and movability (the fields named
	/// ...Object), eight rotate markers (the ...RotateMarkerOn... fields), an effect and a sound
	/// per type.
	/// </summary>
	private static GameObject Detonator(GameObject keyIcon)
	{
		GameObject piece = Make.Obj("Detonator");
		DetonatorScript detonator = piece.AddComponent<DetonatorScript>();
		piece.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0.1f);
		// Type.GetFields() lists the public fields, so the visuals and markers built here follow
		// DetonatorScript's declarations. Adding a public GameObject field whose name ends in
		// Object gets a visual child without any change to this method.
		foreach (FieldInfo field in typeof(DetonatorScript).GetFields())
		{
			if (field.FieldType == typeof(GameObject) && field.Name.EndsWith("Object"))
			{
				// Each visual is an inactive child named after its field, so field names and child
				// names match one to one.
				GameObject visual = Make.Obj(field.Name, piece, false);
				visual.AddComponent<Animator>();
				visual.AddComponent<SpriteRenderer>();
				field.SetValue(detonator, visual);
			}
			else if (field.FieldType == typeof(DetonatorRotatorScript))
			{
				// leftRotateMarkerOnPC turns the detonator left, and sits on its left side.
				DetonatorRotatorScript marker = Make.Add<DetonatorRotatorScript>(field.Name, piece, false);
				// The direction is the field name up to "Rotate", parsed ignoring case, so
				// "leftRotateMarkerOnPC" gives "left". A marker field whose name lacks "Rotate"
				// makes IndexOf return -1, and Substring then throws.
				marker.direction = System.Enum.Parse<Directions>(field.Name.Substring(0, field.Name.IndexOf("Rotate")), true);
				// Worked example: a direction whose value is 1 reads DetonatorX 0 and DetonatorY
				// -1, so the marker sits at (0, 0.4). The y step is negated because the tables
				// count y down the grid while local y points up. z -0.1 puts the marker nearer the
				// camera at z -10.
				marker.transform.localPosition = new Vector3(0.4f * DetonatorX[(int)marker.direction], -0.4f * DetonatorY[(int)marker.direction], -0.1f);
				marker.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.1f);
				marker.gameObject.AddComponent<SpriteRenderer>();
				field.SetValue(detonator, marker);
			}
		}
		// There are eight detonator types, 0 to 7. Each index gets a clip and a strike effect
		// named after its DetonatorType value, for example "Effect" plus the type name.
		detonator.effectSound = new AudioClip[8];
		detonator.strikeEffectPC = new List<GameObject>();
		for (int type = 0; type < 8; type++)
		{
			detonator.effectSound[type] = Make.Clip("Effect" + (DetonatorType)type);
			detonator.strikeEffectPC.Add(Effect("StrikeEffect" + (DetonatorType)type));
		}
		// This is the same list object, not a copy, so anything added to one list shows in the
		// other.
		detonator.strikeEffectMobile = detonator.strikeEffectPC;
		detonator.selectionSound = Make.Clip("Selection");
		detonator.rotationSound = Make.Clip("Rotation");
		detonator.keyInfoPrefab = keyIcon;
		detonator.originalScale = Vector3.one;
		detonator.touchDeadZone = 0.2f;
		detonator.blinkingTime = 1f;
		detonator.blinkingScale = 0.2f;
		detonator.showingOrDisappearingTime = 0.5f;
		detonator.keyInfoOffsetX = 0.35f;
		detonator.keyInfoOffsetY = -0.35f;
		detonator.displayRotatorsWhenPutOnBoard = true;
		detonator.displayRotatorsWhenPutOnBoardTime = 2f;
		detonator.rotatorsDisappearingTime = 0.5f;
		return Make.Prefab("Pieces/Detonator", piece);
	}

	// Steps of each Directions value, as the detonator's ARROW_X and ARROW_Y (y down the grid).
	private static readonly int[] DetonatorX = { 0, 0, 1, 0, -1 };
	private static readonly int[] DetonatorY = { 0, -1, 0, 1, 0 };

	private static GameObject Effect(string name)
	{
		GameObject effect = Make.Obj(name);
		effect.AddComponent<EffectSettings>();
		effect.AddComponent<SpriteRenderer>();
		// Registered under "Effects/" plus the name. EffectSettings is the component the board
		// tunes, as with KeyStrikeEffect's MoveSpeed.
		return Make.Prefab("Effects/" + name, effect);
	}

	/// <summary>
	/// The toolbar slot: one ToolbarSlot per detonator type, the toolbar keeps the matching one.
	/// </summary>
	private static GameObject Slot()
	{
		GameObject slot = Make.Obj("Slot");
		// One child per DetonatorType, named "Slot" plus the type name, each with its slotType set
		// and a 1 by 1 sprite.
		for (int type = 0; type < 8; type++)
		{
			ToolbarSlot typeSlot = Make.Add<ToolbarSlot>("Slot" + (DetonatorType)type, slot);
			typeSlot.slotType = (DetonatorType)type;
			typeSlot.gameObject.AddComponent<SpriteRenderer>().size = new Vector2(1, 1);
		}
		return Make.Prefab("Toolbar/Slot", slot);
	}

	private static GameObject Counter()
	{
		GameObject counter = Make.Obj("DetonatorCounter");
		counter.AddComponent<DetonatorCounterScript>();
		counter.AddComponent<TextMesh>();
		return Make.Prefab("Toolbar/DetonatorCounter", counter);
	}

	private static GameObject KeyIcon()
	{
		GameObject keyIcon = Make.Obj("KeyIcon");
		keyIcon.AddComponent<KeyIconScript>();
		keyIcon.AddComponent<TextMesh>();
		keyIcon.AddComponent<SpriteRenderer>();
		return Make.Prefab("Toolbar/KeyIcon", keyIcon);
	}

	// -----------------------------------------------------------------------------------------
	// menu
	// -----------------------------------------------------------------------------------------

	private static GameObject Menu()
	{
		GameObject root = Make.Obj("Menu");
		MenuBackgroundScript background = Make.Add<MenuBackgroundScript>("MenuBackground", root);
		// The two arrays pair by index: Cloud1 moves along (-2, 0, 0) and Cloud2 along (2, 0, 0).
		// The loop runs over movingObjects, whose length of 2 matches the directions.
		background.movingObjects = new GameObject[2];
		background.movingDirections = new Vector3[] { new Vector3(-2, 0, 0), new Vector3(2, 0, 0) };
		for (int i = 0; i < background.movingObjects.Length; i++)
		{
			background.movingObjects[i] = Make.Obj("Cloud" + (i + 1), background.gameObject);
			background.movingObjects[i].AddComponent<SpriteRenderer>();
		}

		// Both menu cameras start at the same place and size, and Make.Camera tags each one
		// MainCamera. stageSelectionPosition keeps z at -10, so moving there changes only x and y.
		MenuCamera menuCamera = Make.Camera("MenuCamera", root, new Vector3(0, 0, -10), 5).gameObject.AddComponent<MenuCamera>();
		menuCamera.cameraZoomAnimationTime = 1f;
		menuCamera.cameraFadeAnimationTime = 0.5f;
		menuCamera.stageSelectionPosition = new Vector3(0, 2, -10);
		menuCamera.stageSelectionSize = 3f;

		LevelSelectCamera levelSelectCamera = Make.Camera("LevelSelectCamera", root, new Vector3(0, 0, -10), 5).gameObject.AddComponent<LevelSelectCamera>();
		levelSelectCamera.changeCameraAnimationTime = 1f;
		return root;
	}

	// -----------------------------------------------------------------------------------------
	// intro and outro
	// -----------------------------------------------------------------------------------------

	/// <summary>
	/// A cutscene: its script and clip, the fading camera, the first shot's perspective camera, a
	/// text shown over it and its canvas with the skip button.
	/// </summary>
	private static GameObject IntroOrOutro(string name, string textKey)
	{
		GameObject root = Make.Obj(name);
		IntroOrOutroScript script = root.AddComponent<IntroOrOutroScript>();
		// A one-clip list holding "IntroSound" or "OutroSound". The PlaySound event below passes
		// "0", which CutsceneClip.Fire turns into int 0 when the receiving method takes an int.
		script.sounds = new List<AudioClip> { Make.Clip(name + "Sound") };
		// The clip's animation events: a sound, the voice of the text, the music fade, the end.
		CutsceneClip clip = root.AddComponent<CutsceneClip>();
		// CutsceneClip.Update stops at the first event whose time is still ahead, so events must
		// be added in ascending time, as here: 0.5, 1, 4 and 5.5 seconds after the cutscene is
		// created.
		clip.Add(0.5f, "PlaySound", "0");
		clip.Add(1f, "PlayVoice", textKey);
		// MusicFade gets no parameter, so Fire passes null if the method takes one.
		clip.Add(4f, "MusicFade");
		clip.Add(5.5f, "IntroFinished", "0");

		// Made with Make.Camera, so this camera is tagged MainCamera and gets bloom; its fade
		// takes 1 second.
		Make.Camera(name + "Camera", root, new Vector3(0, 0, -10), 5).gameObject.AddComponent<IntroOutroCamera>().cameraFadeAnimationTime = 1f;
		// Made with Make.Add rather than Make.Camera, so it gets no MainCamera tag, no bloom and
		// the default position.
		Camera firstCamera = Make.Add<Camera>(name + "FirstCamera", root);
		firstCamera.fieldOfView = 60;
		firstCamera.gameObject.AddComponent<IntroOutroFirstCamera>();

		TextMesh text = Make.Add<TextMesh>(name + "Text", root);
		text.gameObject.AddComponent<Renderer>();
		// Uses the same key as the PlayVoice event, so the shown text and the voice come from one
		// localization entry.
		text.gameObject.AddComponent<Localization>().key = textKey;

		IntroOutroCanvas canvas = Make.Add<IntroOutroCanvas>("IntroOutroCanvas", root);
		canvas.skipButton = Make.Obj("SkipButtonPanel", canvas.gameObject);
		// The ApplicationModel is looked up when the button is clicked, not while the prefab is
		// built. The name SkipButton is what the command `button SkipButton` finds, and
		// Program.FindButton also requires the button to be interactable and enabled.
		Make.Button("SkipButton", canvas.skipButton, () => Object.FindObjectOfType<ApplicationModel>().SkipIntroOrOutro(), "SKIP")
			.gameObject.AddComponent<ShowHideUIWithScaleAnimation>().hiddenOnStart = true;
		return root;
	}
}
