/*
 * Loads a level from a text resource, builds it as a two-layer grid of floor fields and main
 * pieces, and runs play on it. During play, detonators are placed, swapped, dragged and rotated,
 * with each move recorded in an UndoManager; light is recomputed from the starting fields after
 * changes, and wins are checked against mines, stay-alivers and stars. Start caches the canvas
 * references and calls LoadLevel, which also sizes the camera and places the toolbar. Button
 * handlers mostly set "...ToShow" or "to..." flags rather than acting at once; Update consumes
 * them when no panel GameObject is active and, for summaries and level changes, when the board is
 * invisible. LateUpdate moves buildingState through two showing phases to playing, and through two
 * hiding phases to invisible, scaling pieces and the toolbar in two groups. The board arrays, the
 * grid size, the hint table and buildingState are shared by nearly every method; LoadLevel
 * rebuilds them and DestroyLevel releases them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SmartLocalization;
using System;

public class Board : MonoBehaviour, BoardPieceHolder
{
	//config - you can set it in unity editor
	public float buildingPhaseTime;
	/// <summary>
	/// Height of the sine wobble that ScaleBoard adds to a piece's growth. The wobble is multiplied
	/// by (1 - progress), so it fades out and the piece ends at exactly its full size when progress
	/// reaches 1.
	/// </summary>
	public float buildingEffectAmplitude;
	/// <summary>
	/// Per-cell spread of the progress exponent. ScaleBoard raises progress to 1 + r * this value,
	/// where r is a cell's random number shifted into [-0.5, 0.5), so cells grow along different
	/// curves.
	/// </summary>
	public float buildingParamTimeRange;
	/// <summary>
	/// Base exponent applied to the cell's progress inside the sine; the paired range value moves
	/// it by up to half the range either way per cell.
	/// </summary>
	public float buildingParamA;
	public float buildingParamARange;
	/// <summary>
	/// Base frequency factor of the sine in ScaleBoard; a value of 1 gives half a sine period over
	/// the animation. The paired range value varies it per cell in the same way.
	/// </summary>
	public float buildingParamB;
	public float buildingParamBRange;

	//level building
	private float timeOfBuildingState;
	/// <summary>
	/// Animation state read and written by LateUpdate, Update and the level-flow methods. Its
	/// default is the enum's first member, BOARD_SHOWING_PHASE1, so a newly created board starts by
	/// growing in.
	/// </summary>
	private BoardBuildingStates buildingState;
	/// <summary>
	/// LoadLevel picks from emptyFieldFiles, minePrefab and blockerFiles by current stage minus
	/// one, so each list needs one entry per stage, in stage order.
	/// </summary>
	public List<GameObject> emptyFieldFiles;
	public List<GameObject> minePrefab;
	public GameObject starPrefab;
	public GameObject detonatorPrefab;
	public List<GameObject> blockerFiles;
	public GameObject gatePrefab;
	public GameObject stayAliverPrefab;
	/// <summary>
	/// Only the localPosition of these arrow objects is read, as an offset from a cell's centre in
	/// GetCircleOnArrowOnTheBoardCell.
	/// </summary>
	public GameObject detonatorLeftArrow;
	public GameObject detonatorRightArrow;
	public GameObject detonatorUpArrow;
	public GameObject detonatorDownArrow;
	public ToolbarScript toolbar;
	/// <summary>
	/// Fractions used when the toolbar is placed close to the screen edge. With camera size 5, a
	/// horizontal toolbar and bottom factor 0.1, the toolbar centre goes to y = -5 * 0.9 = -4.5;
	/// the tutorial variant replaces the bottom factor on tutorial levels.
	/// </summary>
	public float toolbarDistanceFromLeftFactor;
	public float toolbarDistanceFromBottomFactor;
	public float toolbarDistanceFromBottomFactorInTutorial;
	public Game game;
	private GameCamera mainCamera;
	public Tutorial tutorial;

	//audio
	public AudioClip startSound;
	public AudioClip startHidingSound;

	//particles
	public GameObject keyStrikeEffectPC;
	public GameObject keyStrikeEffectMobile;
	public AudioClip keyStrikeSound;
	public AudioClip segmentUnlockSound;

	//undo manager management
	private UndoManager undoManager;

	//undo and skip tutorial buttons
	private GameObject undoButton;
	private GameObject skipTutorialButton;

	//application model
	private ApplicationModel applicationModel;
	/// <summary>
	/// Found by type in Start; LoadLevel and MainMenuClicked check it for null before showing or
	/// hiding it.
	/// </summary>
	private KeyCounterScript keyCounter;
	//hiding key counter after key was added to destination counter and euphory has experd
	private float keyCounterEffectTimeToLive = 0;

	//summary screens
	public AudioClip levelCompleteWithKeySound;
	public AudioClip levelCompleteWithoutKeySound;

	//set detonator on board sound
	public AudioClip addDetonatorSound;

	//images used as panels
	private GameObject gamePanel;
	/// <summary>
	/// A panel is opened by activating its GameObject and setting the animator bool "visible".
	/// IsAnyPanelVisible tests only activeSelf, so a panel whose bool is false still counts as
	/// visible until its GameObject is deactivated.
	/// </summary>
	private Animator nextLevelQuestionPanel;
	private Animator summaryWithoutKeyPanel;
	private Animator summaryWithKeyPanel;
	private Animator summaryAreaCompletedWithoutKeyPanel;
	private Animator summaryAreaCompletedWithKeyPanel;
	private Animator unlockSegmentQuestion;
	private Animator notEnoughtKeysMessage;
	private Animator newStageUnlockQuestion;
	private Animator rateMePanel;
	private GameObject keyPadObject;
	/// <summary>
	/// Requests set by handlers and consumed by Update, which opens the matching panel once no
	/// panel GameObject is active and then clears the flag, so panels appear one at a time.
	/// </summary>
	private bool nextLevelQuestionPanelToShow;
	private bool summaryWithoutKeyPanelToShow;
	private bool summaryWithKeyPanelToShow;
	private bool unlockSegmentQuestionToShow;
	private bool notEnoughtKeysMessageToShow;
	private bool newStageUnlockQuestionToShow;
	private bool newAreaWithKeyToShow;
	private bool newAreaWithoutKeyToShow;
	private bool rateMeToShow;
	/// <summary>
	/// A level change takes two steps: phase 1 starts the hiding animation, and phase 2 waits for
	/// the board to be invisible, then destroys and reloads it. toDestroyLevel, toNextSegment,
	/// toNewSegmentUnlockAnimation and toStartLevel are likewise consumed in Update.
	/// </summary>
	private bool toNextLevelPhase1;
	private bool toNextLevelPhase2;
	private bool toDestroyLevel;
	private bool toNextSegment;
	private bool toNewSegmentUnlockAnimation;
	private bool toStartLevel;

	//text on buttons
	private Button nextLevelWithBonusButton;
	private Button nextLevelWithoutBonusButton;
	private Button nextLevelWithBonusButtonMobile;
	private Button nextLevelWithoutBonusButtonMobile;
	/// <summary>
	/// These Localization components get a key or values assigned before their text is shown.
	/// </summary>
	private Localization unlockSegmentText;
	private Text unlockSegmentPriceText;
	private Localization notEnoughtKeysText;
	private Localization newAreaNameText;

	//story panel
	private GameObject storyPanel;
	private Animator storyAvatar;
	private GameObject storyPlayButton;
	private Localization storyAvatarText;
	private ScreenCircleScript screenCircle;

	//audio panel
	private GameObject audioPanel;
	/// <summary>
	/// True between SoundButtonClicked and BackFromAudioPanelClicked; Update uses it to close the
	/// audio panel before showing the win-without-bonus question.
	/// </summary>
	private bool audioPanelIsVisible = false;

	//level name stage and level text
	public float stageTextShowingHidingTime;
	public float stageTextShowTime;
	/// <summary>
	/// Seconds since LoadLevel or ResetLevel restarted the stage text; Update derives the text's
	/// fade from it.
	/// </summary>
	private float stageTextTime = 0;
	private LevelNameScript levelName;
	private Text stageText;

	//whole board
	public const int BOARD_LAYERS_COUNT=2; //main piece and floor piece
	/// <summary>
	/// Layer indices into the first dimension of board, boardCellSizes and boardCellRandoms. All
	/// three are indexed [layer][y][x], with y = 0 as the top row.
	/// </summary>
	public const int BOARD_LAYER_MAIN=0;
	public const int BOARD_LAYER_FLOOR=1;
	/// <summary>
	/// World-space area in which GetPiecePosition centres the grid around this object's position.
	/// It may be larger than the grid, and the slack becomes equal borders on both sides.
	/// </summary>
	public float width;
	public float height;
	/// <summary>
	/// World size of one cell, used for piece positions, floor colliders, toolbar dimensions and
	/// the camera fit.
	/// </summary>
	public float cellWidth;
	public float cellHeight;
	/// <summary>
	/// SetCamera clamps the camera size between half of these values, since the size it computes is
	/// half of the needed height.
	/// </summary>
	public float minCameraSize;
	public float maxCameraSize;
	/// <summary>
	/// In SetCamera, topBorderSize is extra height added above the grid, and sideBorderSize is
	/// extra width on each side (for a vertical toolbar, the toolbar's minimum width is used
	/// instead when it is larger).
	/// </summary>
	public float topBorderSize;
	public float sideBorderSize;
	// for 9:3 resolutions show level after show summaries
	public bool hideBoardBeforeSummary=false;
	/// <summary>
	/// Set when ShowFinalSummary has only started hiding the board. Once the board is invisible,
	/// Update calls ShowFinalSummary again; that call clears this flag and queues the summary.
	/// </summary>
	private bool toShowSummary=false;

	//light propagation
	public float hintLoadingTime = 5;
	/// <summary>
	/// Passed with the next field to DetonatorScript.UpdateLight when light is recomputed with
	/// animation; silent updates pass zero for both.
	/// </summary>
	public float lightPropagationTime;
	public float delayBetweanLightningAndEffect;
	/// <summary>
	/// Set while LoadLevel reads a star. bonusPositionX and bonusPositionY keep the cell of the
	/// last star read, which CreateKeyCounterEffect uses as the effect's start.
	/// </summary>
	internal bool isLevelWithBonus;
	internal int bonusPositionX;
	internal int bonusPositionY;
	/// <summary>
	/// Win state written by UpdateLights. The NeedNotify flags tell Update that a panel still has
	/// to be shown, and are cleared once it has been queued.
	/// </summary>
	internal bool winWithoutBonus;
	internal bool winWithoutBonusUserNeedNotify;
	internal bool finalWin;
	internal bool finalWinUserNeedNotify;

	//board state hash - for intelligent replace strategy
	internal ulong boardHash;

	//logical representation of a board
	internal BoardPiece[][][] board;

	//grid information
	private int cellsCountX;
	/// <summary>
	/// Grid size after any rotation by CorrectBoardOrientation, so the two counts may be swapped
	/// relative to the level file.
	/// </summary>
	private int cellsCountY;

	//scaling efects information
	internal BoardPieceCharSignature[][] hintTable;
	/// <summary>
	/// Zero-based cells where light starts; they are rotated together with the board.
	/// </summary>
	List<Vector2> startingPoints;
	/// <summary>
	/// Each piece's localScale.x when it was created, which is the full size ScaleBoard scales
	/// towards.
	/// </summary>
	private float[][][] boardCellSizes;
	/// <summary>
	/// Three random numbers in [0, 1) per created piece, used by ScaleBoard to vary each cell's
	/// growth curve.
	/// </summary>
	private Vector3[][][] boardCellRandoms;
	public bool hintEnable=true;
	private bool hintDisableBecauseOfGamePanelOff=false;
	private GameObject hintButton;
	/// <summary>
	/// The single hint detonator shown, or null. It is a child of the board but is not stored in
	/// the board array, so lighting and win checks do not see it.
	/// </summary>
	private DetonatorScript hintDetonator;
	public float hintButtonBlinkTime = 1.0f;
	/// <summary>
	/// Being static, the blink time and hint charge are shared by all Board instances and are not
	/// reset by LoadLevel, so a hint that is still charging keeps charging into the next level.
	/// </summary>
	private static float hintButtonBlinkCurrentTime = 1.0f;
	private static float hintCurrentLoad = 1.0f;
	public float hintButtonBlinkSize = 0.2f;
	public AudioClip hintSound;
	public AudioClip hintLoadedSound;
	public AudioClip hintNotLoadedYetSound;

	//story
	private string storyTextAtStart;
	private string storyTextAtEnd;

	//tutorial
	private string tutorialScript;

	//stats for analytics
	private bool undoWasUsedInLevel = false;
	/// <summary>
	/// Reported to applicationModel.LevelComplete; a level counts as done without help only when
	/// neither undo nor restart was used.
	/// </summary>
	private bool restartWasUsedInLevel = false;
	private bool skipTutorialUsed = false;

	//new area unlocked animation
	private Animator newSegmentUnlockedAnimation;

	/// <summary>
	/// Advances currentLine to the first line with non-zero length, or to lines.Length if none is
	/// left. A line holding only spaces or a carriage return is not skipped.
	/// </summary>
	void skipEmptyLines(string[] lines, ref int currentLine) {
		while (currentLine < lines.Length) {
			if (lines [currentLine].Length > 0) {
				break;
			}
			currentLine++;
		}
	}

	/// <summary>
	/// Identifies this holder as the board to code that works through the BoardPieceHolder
	/// interface.
	/// </summary>
	public BoardPieceHolderType GetBoardPieceHolderType(){
		return BoardPieceHolderType.BOARD;
	}

	/// <summary>
	/// All canvas references are cached before LoadLevel runs, because loading shows the level
	/// name, switches the undo, skip-tutorial and hint buttons, and fills the stage text.
	/// </summary>
	void Start(){
		mainCamera = game.GetCamera ();
		GameCanvas gameCanvas = FindObjectOfType<GameCanvas> ();
		gamePanel = gameCanvas.gamePanel; 
		nextLevelQuestionPanel = gameCanvas.nextLevelQuestionPanel;
		summaryWithoutKeyPanel = gameCanvas.summaryWithoutKeyPanel;
		summaryWithKeyPanel = gameCanvas.summaryWithKeyPanel;
		summaryAreaCompletedWithoutKeyPanel = gameCanvas.summaryAreaCompletedWithoutKeyPanel;
		summaryAreaCompletedWithKeyPanel = gameCanvas.summaryAreaCompletedWithKeyPanel;
		unlockSegmentQuestion = gameCanvas.unlockSegmentQuestion;
		notEnoughtKeysMessage = gameCanvas.notEnoughtKeysMessage;
		newStageUnlockQuestion = gameCanvas.newStageUnlockQuestion;
		rateMePanel = gameCanvas.rateMePanel;
		keyPadObject = gameCanvas.keyPadObject;
		hintButton = gameCanvas.hintButton;
		newSegmentUnlockedAnimation = gameCanvas.newSegmentUnlockedAnimation;
		nextLevelWithBonusButton = gameCanvas.nextLevelWithBonusButton;
		nextLevelWithoutBonusButton = gameCanvas.nextLevelWithoutBonusButton;
		nextLevelWithBonusButtonMobile = gameCanvas.nextLevelWithBonusButtonMobile; 
		nextLevelWithoutBonusButtonMobile = gameCanvas.nextLevelWithoutBonusButtonMobile; 
		unlockSegmentText = gameCanvas.unlockSegmentText; 
		unlockSegmentPriceText = gameCanvas.unlockSegmentPriceText; 
		notEnoughtKeysText = gameCanvas.notEnoughtKeysText; 
		newAreaNameText = gameCanvas.newAreaNameText; 
		audioPanel = gameCanvas.audioPanel; 
		storyPanel = gameCanvas.storyPanel; 
		storyAvatar = gameCanvas.storyAvatar; 
		storyPlayButton = gameCanvas.storyPlayButton; 
		storyAvatarText = gameCanvas.storyAvatarText;
		screenCircle = FindObjectOfType<ScreenCircleScript>(); 
		levelName = gameCanvas.levelName;
		stageText = gameCanvas.stageText;
		undoButton = gameCanvas.undoButton;
		skipTutorialButton = gameCanvas.skipTutorialButton;
		gameCanvas.SetBoard (this);

		applicationModel = FindObjectOfType<ApplicationModel> ();
		keyCounter = FindObjectOfType<KeyCounterScript> ();
		Vector3 keyCounterPosition = Camera.main.ScreenToWorldPoint (keyCounter.transform.position);			

		// Loads the first level; later levels are loaded from Update after the old one is
		// destroyed.
		LoadLevel ();
	}

	/// <summary>
	/// The index must be below the number of starting points; the list indexer throws otherwise.
	/// </summary>
	internal Vector2 GetStartPoint(int i){		
		return startingPoints [i];
	}

	/// <summary>
	/// Centres a countX by countY grid in the width by height area and returns the centre of cell
	/// (x, y), with row 0 at the top. With width 10, cellWidth 1 and countX 6, borderX is 2, so x =
	/// 0 gives -5 + 0.5 + 2 = -2.5 and x = 5 gives 2.5. With height 8, cellHeight 1 and countY 4, y
	/// = 0 gives 4 - 0.5 - 2 = 1.5. All values are relative to this object's position.
	/// </summary>
	internal Vector3 GetPiecePosition(int countX, int countY, int x, int y, float z){
		float borderX = (width - cellWidth * countX) / 2;
		float borderY = (height - cellHeight * countY) / 2;
		return new Vector3 (
			-width/2 + (x + 0.5f) * cellWidth + transform.position.x + borderX, 
			height/2 - (y + 0.5f) * cellHeight + transform.position.y - borderY, 
			z);
	}

	/// <summary>
	/// Same position for the current grid size, at z 0.
	/// </summary>
	public Vector3 GetPiecePosition(int x, int y){
		return GetPiecePosition (cellsCountX, cellsCountY, x, y, 0);
	}

	/// <summary>
	/// Adds the matching arrow's local offset to the cell centre; a direction other than the four
	/// listed returns the cell centre itself.
	/// </summary>
	public Vector3 GetCircleOnArrowOnTheBoardCell(int x, int y, Directions direction, bool includeBoardRotation){
		Vector3 arrow;
		if (direction == Directions.Left) {
			arrow = detonatorLeftArrow.transform.localPosition;
		} else if (direction == Directions.Right) {
			arrow = detonatorRightArrow.transform.localPosition;
		} else if (direction == Directions.Up) {
			arrow = detonatorUpArrow.transform.localPosition;
		} else if (direction == Directions.Down) {
			arrow = detonatorDownArrow.transform.localPosition;
		} else {
			arrow = Vector3.zero;
		}
		return GetPiecePosition (cellsCountX, cellsCountY, x, y, 0) + arrow;
	}

	/// <summary>
	/// Exact float comparison is enough here, because the stored points were built from integers.
	/// </summary>
	private bool IsStartingPoint(int x, int y){
		foreach (Vector2 v in startingPoints) {
			if (v.x == x && v.y == y) {
				return true;
			}
		}
		return false;
	}

	public ToolbarScript GetToolbar(){
		return toolbar;
	}

	public void SetToolbar(ToolbarScript toolbar){
		this.toolbar = toolbar;
	}

	public int GetCellsCountX(){
		return cellsCountX;
	}

	public int GetCellsCountY(){
		return cellsCountY;
	}

	/// <summary>
	/// Instantiates the prefab at the cell's centre as a child of the board, stores it in the main
	/// layer and records its grid cell and holder. Its starting scale is kept as the size the
	/// building animation grows it to; boardCellRandoms is left to the caller.
	/// </summary>
	public BoardPiece CreateBoardPiece(GameObject prefab, int x, int y){
		Vector3 pos = GetPiecePosition (cellsCountX, cellsCountY, x, y, 0f);
		GameObject newObject = Instantiate (prefab, pos, prefab.transform.rotation, gameObject.transform) as GameObject;
		BoardPiece piece = newObject.GetComponent<BoardPiece>();
		board [BOARD_LAYER_MAIN] [y] [x] = piece;
		piece.SetPosOnGrid (x, y);
		piece.SetParent (this);
		boardCellSizes[BOARD_LAYER_MAIN] [y] [x] = piece.transform.localScale.x;
		piece.SetApplicationModel (applicationModel);
		return piece;
	}

	/// <summary>
	/// Reads the level file in a fixed order: a header line whose first token "GENERATOR" asks for
	/// generation, the level name on the next line, width, height, the starting-point line, one row
	/// of signature characters per board row, eight toolbar slot counts, the hint rows unless the
	/// level is generated, and finally key: value lines. Any exception is caught and logged at the
	/// end, so a malformed file leaves the level built only up to the failing step.
	/// </summary>
	void LoadLevel(){
		try {
			// The static Control switches are set back to allowed, so locks left by a previous
			// level or tutorial do not carry over.
			Control.allowDetonatorClicking = true;
			Control.allowToolbarClicking = true;
			Control.allowDragAndDrop = true;
			Control.allowRotation = true;
			Control.detonatorsRotatorsLocked = false;
			Control.detonatorsRotatorsDisabled = false;
			Control.detonatorsOnBoardKeyInfoDisabled = false;
			undoWasUsedInLevel = false;
			restartWasUsedInLevel = false;
			skipTutorialUsed = false;
			//here implement level loading
			TextAsset textAsset =  Resources.Load ("Levels"+System.IO.Path.DirectorySeparatorChar+applicationModel.GetCurrentLevelName ()) as TextAsset;
			string[] lines = textAsset.ToString ().Split ('\n');
			int currentLine = 0;

			//header line
			skipEmptyLines (lines, ref currentLine);
			// The level name must be on the line right after the header; no blank lines are
			// skipped before it.
			string line = lines [currentLine++].Trim ();
			string[] headerTokens = line.Split (' ');
			levelName.SetLevelName (lines [currentLine++].Trim (), applicationModel.GetCurrentLevel (), applicationModel.GetTutorialsCount (applicationModel.GetCurrentStage ()));
			// headerTokens 1 and 2 are read as integers only when generation is requested.
			bool generate = headerTokens [0] == "GENERATOR";

			//board's width
			skipEmptyLines (lines, ref currentLine);
			cellsCountX = int.Parse (lines [currentLine++]);

			//board's height
			skipEmptyLines (lines, ref currentLine);
			cellsCountY = int.Parse (lines [currentLine++]);

			//starting point
			skipEmptyLines (lines, ref currentLine);
			// The first number is the point count, followed by one-based x y pairs: "2 1 1 3 4"
			// gives (0, 0) and (2, 3).
			string[] startingPointsArr = lines [currentLine++].Split (' ');
			int startingPointCount = int.Parse (startingPointsArr [0]);
			startingPoints = new List<Vector2> ();
			for (int i=0; i<startingPointCount; i++) {
				int x = int.Parse (startingPointsArr [i * 2 + 1]) - 1;
				int y = int.Parse (startingPointsArr [i * 2 + 2]) - 1;
				startingPoints.Add (new Vector2 (x, y));
			}

			//board definition
			//array of signatures from file
			BoardPieceCharSignature[][] boardFromFile = new BoardPieceCharSignature[cellsCountY][];
			skipEmptyLines (lines, ref currentLine);
			for (int i=0; i<cellsCountY; i++) {
				boardFromFile [i] = new BoardPieceCharSignature[cellsCountX];
				skipEmptyLines (lines, ref currentLine);
				string lineOfSignatures = lines [currentLine++].TrimStart ();
				for (int j=0; j<cellsCountX; j++) {
					// Each character is cast directly to the enum, so its value is the character
					// code. Only the first cellsCountX characters after leading whitespace are
					// read, and a shorter row throws and aborts loading.
					boardFromFile [i] [j] = (BoardPieceCharSignature)lineOfSignatures [j];
				}
			}
			// The file's size is kept because the hint rows in the file are read in this unrotated
			// shape.
			int fileCellsCountX = cellsCountX;
			int fileCellsCountY = cellsCountY;

			//correct the type of the board so that the level looks the best on the screen
			if (!applicationModel.isCurrentStageTutorial) {
				// Tutorial stages keep the file's layout; other boards can be turned a quarter
				// turn to fit the screen's aspect.
				CorrectBoardOrientation (ref boardFromFile, ref cellsCountX, ref cellsCountY, startingPoints);
			}

			//board containers
			//logical representation of a board
			board = new BoardPiece[BOARD_LAYERS_COUNT][][];
			boardCellSizes = new float[BOARD_LAYERS_COUNT][][];
			boardCellRandoms = new Vector3[BOARD_LAYERS_COUNT][][];
			for (int i = 0; i < BOARD_LAYERS_COUNT; i++) {
				board [i] = new BoardPiece[cellsCountY] [];
				boardCellSizes [i] = new float[cellsCountY] [];
				boardCellRandoms [i] = new Vector3[cellsCountY] [];
				for (int j = 0; j < cellsCountY; j++) {
					board [i] [j] = new BoardPiece[cellsCountX];
					boardCellSizes [i] [j] = new float[cellsCountX];
					boardCellRandoms [i] [j] = new Vector3[cellsCountX];
				}
			}
			// Stages are one-based, hence the minus one.
			GameObject emptyFieldFile = emptyFieldFiles [applicationModel.GetCurrentStage () - 1];
			GameObject blockerFile = blockerFiles [applicationModel.GetCurrentStage () - 1];
			GameObject minePrefabStage = minePrefab [applicationModel.GetCurrentStage () - 1];

			//create objects
			System.Random rnd = new System.Random ();
			isLevelWithBonus = false;
			for (int j=0; j<cellsCountY; j++) {
				for (int i=0; i<cellsCountX; i++) {
					// Each cell yields an optional floor field and an optional main piece. A hole
					// gets neither; blockers and gates get a main piece without a floor; mines,
					// stars, stay-alivers and detonators sit on a floor field. A signature that
					// matches no case is built as a plain empty field.
					BoardPieceCharSignature piece = boardFromFile [j] [i];
					bool isEmptyField = true;				
					//create pieces on the middle layer
					GameObject prefab = null;

					//which main piece can be on this place
					if (piece == BoardPieceCharSignature.EmptyField) {
						prefab = null;
					} else if (piece == BoardPieceCharSignature.Hole) {
						continue;
					} else if (piece == BoardPieceCharSignature.Blocker) {
						prefab = blockerFile;
						isEmptyField = false;
					} else if (piece == BoardPieceCharSignature.GateUp 
						|| piece == BoardPieceCharSignature.GateDown 
						|| piece == BoardPieceCharSignature.GateRight 
						|| piece == BoardPieceCharSignature.GateLeft) {
						prefab = gatePrefab;
						isEmptyField = false;
					} else if (piece == BoardPieceCharSignature.StayAliver) {
						prefab = stayAliverPrefab;
					} else if (piece == BoardPieceCharSignature.Mine) {
						prefab = minePrefabStage;
					} else if (piece == BoardPieceCharSignature.Star) {
						prefab = starPrefab;
						isLevelWithBonus = true;
						bonusPositionX = i;
						bonusPositionY = j;
					} else if (piece >= BoardPieceCharSignature.ImmovableDetonatorMirrorUp 
						&& piece <= BoardPieceCharSignature.ImmovableDetonatorCrossDown) {
						// Immovable and movable detonators share one prefab and are told apart
						// later by their signature; both range tests depend on the order of the
						// enum's members.
						prefab = detonatorPrefab;
					} else if (piece >= BoardPieceCharSignature.MovableDetonatorMirrorUp 
						&& piece <= BoardPieceCharSignature.MovableDetonatorCrossDown) {
						prefab=detonatorPrefab;
					}

					//create objects on the middle layer
					Vector3 pos = GetPiecePosition (cellsCountX, cellsCountY, i, j, 0f);
					// z = 1 puts floor fields one unit behind main pieces, which are created at z
					// 0.
					pos.z = 1;

					//create empty fields on the floor layer
					if (isEmptyField) {
						// Each floor field is told whether it is a starting field; UpdateLights
						// lights the board from these.
						GameObject newObject = Instantiate (emptyFieldFile, pos, Quaternion.identity, gameObject.transform) as GameObject;
						EmptyFieldScript floorPiece = newObject.GetComponent<EmptyFieldScript> ();
						floorPiece.SetStartingField(IsStartingPoint(i,j));
						board [BOARD_LAYER_FLOOR] [j] [i] = floorPiece;
						floorPiece.SetPosOnGrid (i, j);
						floorPiece.SetParent (this);
						floorPiece.ResizeBoxCollider (cellWidth, cellHeight);
						floorPiece.SetApplicationModel (applicationModel);
						boardCellSizes [BOARD_LAYER_FLOOR] [j] [i] = floorPiece.transform.localScale.x;
						boardCellRandoms [BOARD_LAYER_FLOOR] [j] [i] = new Vector3 (( float)rnd.NextDouble(),
																				   ( float)rnd.NextDouble(),
							                                                       ( float)rnd.NextDouble());
					}

					//create on the middle layer
					BoardPiece middlePiece=null;
					if (prefab!=null) {
						middlePiece = CreateBoardPiece(prefab, i, j);
						boardCellRandoms [BOARD_LAYER_MAIN] [j] [i] = new Vector3 (( float)rnd.NextDouble(),
																			       ( float)rnd.NextDouble(),
						                                                           ( float)rnd.NextDouble());
					}

					//custom type operation
					if (prefab == gatePrefab) {
						GateScript gate = (GateScript)middlePiece;
						gate.SetDirection (piece);
					} else if (prefab == detonatorPrefab) {
						DetonatorScript detonator = (DetonatorScript)middlePiece;
						detonator.SetDetonatorTypeAndDirection (piece);
						// Records the starting cell and direction, which ResetLevel uses to put
						// the detonator back.
						detonator.SetInBoardAtStart (true, i, j, detonator.GetDetonatorDirection ());
					}
				}
			}

			//inventory slots
			int[] toolbarSlots = new int[8];
			for (int i = 0; i < 8; i++) {
				skipEmptyLines (lines, ref currentLine);
				toolbarSlots [i] = int.Parse (lines [currentLine++]);
			}

			//hint table
			if (generate) {
				// For generated levels the hint table is only allocated here, at the board's
				// current size, and is not read from the file.
				hintTable = new BoardPieceCharSignature[cellsCountY][];
				for (int j = 0; j < cellsCountY; j++) {
					hintTable [j] = new BoardPieceCharSignature[cellsCountX];
				}
			} else {
				hintTable = new BoardPieceCharSignature[fileCellsCountY][];
				skipEmptyLines (lines, ref currentLine);
				for (int j=0; j<fileCellsCountY; j++) {
					hintTable [j] = new BoardPieceCharSignature[fileCellsCountX];
					skipEmptyLines (lines, ref currentLine);
					string lineOfSignatures = lines [currentLine++].TrimStart ();
					for (int i=0; i<fileCellsCountX; i++) {
						hintTable [j] [i] = (BoardPieceCharSignature)lineOfSignatures [i];
					}
				}
				//correct the hint orientation
				if (fileCellsCountX != cellsCountX) {
					// Rotation only happens on non-square boards and swaps width and height, so a
					// changed width means the board was rotated and the hints must be turned the
					// same way. Null is passed so the starting points are not turned a second
					// time.
					int hintCellsCountX = fileCellsCountX;
					int hintCellsCountY = fileCellsCountY;
					CorrectBoardOrientation (ref hintTable, ref hintCellsCountX, ref hintCellsCountY, null);
				}
			}
			// The toolbar's dimensions have to be set before SetCamera, which reads the toolbar's
			// width, height and minimum size.
			toolbar.SetDimensions (toolbarSlots, cellWidth, cellHeight);
			SetCamera ();
			// The toolbar's collider is sized to the whole view: 2 * size high, and 2 * size
			// scaled by the pixel aspect wide.
			float cameraRatio = mainCamera.GetPixelWidth () / mainCamera.GetPixelHeight ();
			toolbar.CorrectColliderDimenstions (2f * mainCamera.GetSize () * cameraRatio, 2f * mainCamera.GetSize ());

			tutorialScript = string.Empty;
			storyTextAtStart = string.Empty;
			storyTextAtEnd = string.Empty;
			skipEmptyLines (lines, ref currentLine);
			// Each remaining line is split at every colon and trimmed; only "tutorial",
			// "startText" and "endText" are used, and other keys are ignored. A line equal to one
			// of these keys with no colon has no value part, so reading it throws and ends loading
			// through the outer catch.
			while (currentLine < lines.Length) {
				string keyValueLine = lines [currentLine++];
				string[] keyAndValue = keyValueLine.Split (':');
				for (int i = 0; i < keyAndValue.Length; i++) {
					keyAndValue [i] = keyAndValue [i].Trim ();
				}
				if (keyAndValue [0] == "tutorial") {
					tutorialScript = keyAndValue [1];
				} else if (keyAndValue [0] == "startText") {
					storyTextAtStart = keyAndValue [1];
				} else if (keyAndValue [0] == "endText") {
					storyTextAtEnd = keyAndValue [1];
				}
				skipEmptyLines (lines, ref currentLine);
			}
			bool tutorialIsOnThisLevel = tutorialScript != null && tutorialScript.Length > 0;

			//toolbar position
			if (toolbar.IsVertical ()) {
				// A vertical toolbar near the edge is placed from the left of the view: with
				// camera size 5, aspect 1.6 and factor 0.1, x = -8 * 0.9 = -7.2. Otherwise it sits
				// just left of the grid, half a grid width plus half its own minimum width from
				// the board's centre.
				if (toolbar.isCloseToEdge) {
					toolbar.transform.position = new Vector3 (
						(-mainCamera.GetSize () * cameraRatio) * (1 - toolbarDistanceFromLeftFactor),
						transform.position.y,
						1);
				} else {
					toolbar.transform.position = new Vector3 (
						transform.position.x - cellsCountX * cellWidth / 2 - toolbar.minimumWidth / 2,
						transform.position.y,
						1);
				}
			} else {
				// A horizontal toolbar near the edge is placed from the bottom of the view, using
				// the separate factor on tutorial levels; otherwise it sits just below the grid.
				if (toolbar.isCloseToEdge) {
					if (tutorialIsOnThisLevel) {
						toolbar.transform.position = new Vector3 (0, 
							-mainCamera.GetSize () * (1 - toolbarDistanceFromBottomFactorInTutorial),
							1);
					} else {
						toolbar.transform.position = new Vector3 (0, 
							-mainCamera.GetSize () * (1 - toolbarDistanceFromBottomFactor),
							1);					
					}
				} else {
					toolbar.transform.position = new Vector3 (
						0,
						transform.position.y - cellsCountY * cellHeight / 2 - toolbar.minimumHeight / 2,
						1);
				}
			}

			// Init runs after positioning and receives the same slot counts given to
			// SetDimensions.
			toolbar.Init (this, toolbarSlots);

			//generate level if its proper level
			if (generate) {				
				// A failure in generation is only logged, so the level continues with what was
				// built.
				BoardGenerator boardGenerator = new BoardGenerator (this, toolbar);
				try {
					boardGenerator.GenerateMinesAndStayAlivers (int.Parse (headerTokens [1]), int.Parse (headerTokens [2]));
				} catch (Exception) {
					Debug.LogError ("GenerateMinesAndStayAlivers crashed");
				}
			}

			//level name animation, and lock while tutorial on
			levelName.StartShowing ();
			// Tutorial levels start frozen, with the undo and hint buttons hidden and the skip
			// button shown; Update unfreezes the board when it starts the tutorial.
			if (tutorialIsOnThisLevel) {
				FreezeLevel (true, false);
				if (keyCounter) {
					keyCounter.Hide ();
				}
				undoButton.SetActive (false);
				skipTutorialButton.SetActive (true);
				hintButton.SetActive (false);
			} else {
				if (keyCounter) {
					keyCounter.Show ();
				}
				undoButton.SetActive (true);
				skipTutorialButton.SetActive (false);
				hintButton.SetActive (hintEnable);
			}
			// Update waits for BOARD_PLAYING before starting the tutorial and the story text.
			toStartLevel = true;

			// This first lighting also runs the win check, so a level that is already solved as
			// loaded registers its win at once.
			UpdateLights (false, false);

			// A fresh UndoManager is created per load; tutorials lock it, and the undo button
			// stays disabled until the first move.
			undoManager = new UndoManager (this, toolbar);
			toolbar.SetUndoManager (undoManager);
			if (IsTutorial ()) {
				//during tutorial undo is turned off
				undoManager.Lock ();
			}
			SetEnableUndoButton (false);

			//level name animation
			stageTextTime = 0;
			// The localized template has {1} for the stage and {2} for the level; stage 2, level 5
			// fills them with "2" and "5".
			string stageMessage = LanguageManager.Instance.GetTextValue("GAME_LEVEL");
			stageMessage = stageMessage.Replace ("{1}", ""+applicationModel.GetCurrentStage ());
			stageMessage = stageMessage.Replace ("{2}", ""+applicationModel.GetCurrentLevel ());
			stageText.text =  stageMessage;

			//play audio start
			applicationModel.PlaySound (startSound);
		}
		catch (Exception e) {
			Debug.LogError (e.ToString ());
		}
	}

	/// <summary>
	/// Turns the board a quarter turn when its longer side does not match the screen's longer side;
	/// square boards, and boards whose shape already matches, are left unchanged. The turned array
	/// has cellsCountX rows of cellsCountY characters, and the counts are swapped to match.
	/// </summary>
	private void CorrectBoardOrientation(ref BoardPieceCharSignature[][] boardFromFile, ref int cellsCountX, ref int cellsCountY, List<Vector2> startingPoints){
	    //if width is equal to height no rotation needed
		if (cellsCountX == cellsCountY) {
			return;
		}
		//if width matches screen width and board width is greate than height no rotation is needed
		//if width doesn't match screen width and board width is lower than height no rotation is needed (board will be rotated)		
		bool widerScreen = mainCamera.GetPixelWidth () >= mainCamera.GetPixelHeight ();
		bool wideBoard = cellsCountX > cellsCountY;
		bool rotateClockwise = true;
		if (wideBoard != widerScreen) {
			//rotate board
			BoardPieceCharSignature[][] rotatedBoardFromFile = new BoardPieceCharSignature[cellsCountX][];
			for (int i = 0; i < cellsCountX; i++) {
				rotatedBoardFromFile [i] = new BoardPieceCharSignature[cellsCountY];
				for (int j = 0; j < cellsCountY; j++) {
					if (rotateClockwise) {
						// Clockwise, new[i][j] = old[Y - 1 - j][i]: a board with rows "abc" and
						// "def" becomes rows "da", "eb" and "fc".
						rotatedBoardFromFile [i] [j] = boardFromFile [cellsCountY-j-1] [i];
					} else {
						rotatedBoardFromFile [i] [j] = boardFromFile [j] [cellsCountX-i-1];
					}
				}
			}
			if (startingPoints != null) {
				for (int i = 0; i < startingPoints.Count; i++) {
					if (rotateClockwise) {						
						// Clockwise, (x, y) goes to (Y - 1 - y, x); in the example above, 'a' at
						// (0, 0) ends at (1, 0).
						startingPoints [i] = new Vector2 (cellsCountY-startingPoints [i].y-1, startingPoints [i].x);
					} else {
						startingPoints [i] = new Vector2 (startingPoints [i].y, cellsCountX-startingPoints [i].x-1);
					}
				}
			}
			int storeX = cellsCountX;
			cellsCountX = cellsCountY;
			cellsCountY = storeX;
			boardFromFile = rotatedBoardFromFile;

			//correct board piece directions
			if (rotateClockwise) {
				// Gates and the arrow and mirror immovable detonators carry a direction in their
				// signature, so it is turned by the same quarter turn: Up becomes Right, Right
				// becomes Down, and so on. Other signatures keep their character.
				for (int i = 0; i < cellsCountX; i++) {
					for (int j = 0; j < cellsCountY; j++) {
						BoardPieceCharSignature piece = rotatedBoardFromFile [j] [i];
						if (piece == BoardPieceCharSignature.GateUp) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.GateRight;
						} else if (piece == BoardPieceCharSignature.GateRight) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.GateDown;
						} else if (piece == BoardPieceCharSignature.GateDown) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.GateLeft;
						} else if (piece == BoardPieceCharSignature.GateLeft) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.GateUp;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorArrowUp) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorArrowRight;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorArrowRight) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorArrowDown;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorArrowDown) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorArrowLeft;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorArrowLeft) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorArrowUp;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorMirrorUp) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorMirrorRight;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorMirrorRight) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorMirrorDown;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorMirrorDown) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorMirrorLeft;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorMirrorLeft) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorMirrorUp;
						}
					}
				}
			} else {
				for (int i = 0; i < cellsCountX; i++) {
					for (int j = 0; j < cellsCountY; j++) {
						BoardPieceCharSignature piece = rotatedBoardFromFile [j] [i];
						if (piece == BoardPieceCharSignature.GateUp) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.GateLeft;
						} else if (piece == BoardPieceCharSignature.GateRight) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.GateUp;
						} else if (piece == BoardPieceCharSignature.GateDown) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.GateRight;
						} else if (piece == BoardPieceCharSignature.GateLeft) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.GateDown;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorArrowUp) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorArrowLeft;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorArrowRight) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorArrowUp;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorArrowDown) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorArrowRight;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorArrowLeft) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorArrowDown;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorMirrorUp) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorMirrorLeft;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorMirrorRight) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorMirrorUp;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorMirrorDown) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorMirrorRight;
						} else if (piece == BoardPieceCharSignature.ImmovableDetonatorMirrorLeft) {
							rotatedBoardFromFile [j] [i] = BoardPieceCharSignature.ImmovableDetonatorMirrorDown;
						}
					}
				}
			}
		}
	}

	public void SetFreezeLevel(bool freeze, bool toolbarToo=true, bool silentMode=false){
		//freeze level - so that player can't make mistakes
		if (draggingDetonator) {
			// A detonator being dragged is not in the board array, so its drag is cancelled here
			// rather than left running on a frozen board.
			draggingDetonator.CancelDragging ();
		}
		// Freezes or unfreezes every piece in both layers; silentMode is passed to each piece and
		// to the toolbar.
		for (int i = 0; i < BOARD_LAYERS_COUNT; i++) {
			for (int j = 0; j < cellsCountY; j++) {
				for (int k = 0; k < cellsCountX; k++) {
					BoardPiece piece = this.board [i] [j] [k];
					if (piece!=null) {
						if (freeze) {
							piece.Freeze (silentMode);
						} else {
							piece.UnFreeze (silentMode);
						}
					}
				}
			}
		}
		if (toolbarToo) {
			if (freeze) {
				toolbar.Freeze (silentMode);
			} else {
				toolbar.Unfreeze (silentMode);
			}
		}
	}

	public void FreezeLevel(bool toolbarToo=true, bool silentMode=false){
		SetFreezeLevel (true, toolbarToo, silentMode);
	}

	public void UnfreezeLevel(bool toolbarToo=true, bool silentMode=false){
		SetFreezeLevel (false, toolbarToo, silentMode);
	}

	public bool IsBuildingEffectComplete(){
		return buildingState == BoardBuildingStates.BOARD_PLAYING;
	}

	public void StartDestroyingLevel(){
		toDestroyLevel = true;
		// When the board is already invisible, no hiding animation is started; in both cases
		// Update destroys the level once the state is BOARD_INVICIBLE.
		if (buildingState != BoardBuildingStates.BOARD_INVICIBLE) {
			FreezeLevel (true);
			applicationModel.PlaySound (startHidingSound);
			buildingState = BoardBuildingStates.BOARD_HIDING_PHASE1;
		}
		GamePanelSetVisible (visible: false);
	}

	/// <summary>
	/// The level counts as destroyed when the arrays are released, no panel GameObject is active
	/// and the board is invisible.
	/// </summary>
	public bool IsLevelDestroyed(){
		return board == null && !IsAnyPanelVisible () && buildingState == BoardBuildingStates.BOARD_INVICIBLE;
	}

	/// <summary>
	/// A second call returns at once because board is null. The hint detonator is destroyed
	/// separately because it is not in the board array; buildingState is left as it is.
	/// </summary>
	private void DestroyLevel(){
		if (board == null) {
			return;
		}
		DestroyHint ();
		winWithoutBonus = false;
		winWithoutBonusUserNeedNotify = false;
		finalWinUserNeedNotify = false;
		finalWin = false;
		CloseAllPanels ();
		startingPoints = null;
		tutorial.DestroyTutorial ();
		tutorialScript = null;
		undoManager = null;
		// Every piece GameObject in both layers is destroyed and every array level is cleared
		// before the toolbar's content is removed too.
		for (int i = 0; i < BOARD_LAYERS_COUNT; i++) {
			for (int j = 0; j < cellsCountY; j++) {
				for (int k = 0; k < cellsCountX; k++) {
					BoardPiece piece = this.board [i] [j] [k];
					if (piece!=null) {
						Destroy (piece.gameObject);
					}
					board [i] [j] [k] = null;
				}
				board [i] [j] = null;
			}
			board [i] = null;
		}
		board = null;
		toolbar.DestroyAllContent ();
		Debug.Log ("Level destroyed");
	}

	/// <summary>
	/// Puts the detonators back as they were at load: those placed from the toolbar return to it,
	/// and those that started on the board return to their starting cell and direction. Floor
	/// fields and other main pieces are not moved.
	/// </summary>
	public void ResetLevel(bool inGame){
		if (inGame) {
			restartWasUsedInLevel = true;
		}
		DestroyHint ();
		winWithoutBonus = false;
		winWithoutBonusUserNeedNotify = false;
		finalWinUserNeedNotify = false;
		finalWin = false;

		//close panels
		CloseAllPanels ();

		//remove all not static on grid detonators and statical detonators from board grid and to toolbar
		List<DetonatorScript> removedDetonatorsAtStartList = new List<DetonatorScript> ();
		// Starting detonators are all taken off first and placed back only after the scan, because
		// a starting cell may still hold another detonator that has not been removed yet.
		int detonatorLayer = BOARD_LAYER_MAIN;
		for (int j = 0; j < cellsCountY; j++) {
			for (int i = 0; i < cellsCountX; i++) {
				BoardPiece piece = this.board [detonatorLayer] [j] [i];
				if (piece != null) {
					if (piece.GetBoardPieceType () == BoardPieceType.Detonator) {
						DetonatorScript detonator = (DetonatorScript)piece;
						detonator.ClearBlinking (false);
						SetBoard (i, j, null);
						if (detonator.IsInBoardAtStart ()) {
							removedDetonatorsAtStartList.Add (detonator);
						} else {
							toolbar.AddDetonator (detonator, false);						
						}
					}
				}
			}
		}

		//place all initial detonarots on the board again
		for (int i = 0; i < removedDetonatorsAtStartList.Count; i++) {
			DetonatorScript removedDetonator = removedDetonatorsAtStartList [i];
			int toBoardX = removedDetonator.GetInBoardStartX ();
			int toBoardY = removedDetonator.GetInBoardStartY ();
			Directions toBoardDirection = removedDetonator.GetInBoardStartDirection ();
			Vector3 newPosition = GetPiecePosition (cellsCountX, cellsCountY, toBoardX, toBoardY, 0);
			SetBoard (toBoardX, toBoardY, removedDetonator);
			removedDetonator.SetPosOnGrid (toBoardX, toBoardY);
			removedDetonator.transform.position = newPosition;
			// Directions.NONE marks a detonator whose starting direction does not need to be
			// restored.
			if (toBoardDirection != Directions.NONE) {
				removedDetonator.SetDirection (toBoardDirection);
			}
		}
		//clear selection
		toolbar.ClearSelection (false);

		//undo level and lock undo
		undoManager.Reset ();
		// The undo history is cleared, so the undo button is disabled until the next move.
		SetEnableUndoButton (false);

		tutorial.ResetTutorial ();

		UpdateLights (false, false);

		stageTextTime = 0;
		levelName.StartShowing ();

		// When reset from an invisible board, the level is unfrozen (except on tutorial stages)
		// and the showing animation starts again.
		if (buildingState == BoardBuildingStates.BOARD_INVICIBLE) {
			if (!applicationModel.IsCurrentStageTutorial()) {
				UnfreezeLevel (true, false);
			}
			buildingState = BoardBuildingStates.BOARD_SHOWING_PHASE1;
		}
	}

	/// <summary>
	/// Shows the avatar and plays the voice only when the level file gave a startText key.
	/// </summary>
	void StartStoryText(){
		if (storyTextAtStart != null && storyTextAtStart.Length > 0) {
			StartStoryAvatar (storyTextAtStart);
			Voice.PlayVoiceByTextKey (storyTextAtStart, null);
		}
	}

	/// <summary>
	/// True when the level file gave a tutorial script; DestroyLevel sets the script to null.
	/// </summary>
	public bool IsTutorial(){
		return tutorialScript != null && tutorialScript.Length > 0;
	}

	/// <summary>
	/// Scales the pieces of one group to a progress between 0 and 1: floor fields (type None),
	/// blockers and gates when secondPhase is false, and every other piece when it is true. Each
	/// cell's random numbers bend its curve, so pieces reach full size at different moments.
	/// </summary>
	public void ScaleBoard(float size, bool secondPhase){
		for (int i = 0; i < BOARD_LAYERS_COUNT; i++) {
			for (int j = 0; j < cellsCountY; j++) {
				for (int k = 0; k < cellsCountX; k++) {
					BoardPiece piece = this.board [i] [j] [k];
					if (piece == null) {
						continue;
					}
					float originalSize = 0;
					bool isSizePiece = true;
					if ((piece.GetBoardPieceType () == BoardPieceType.None || piece.GetBoardPieceType () == BoardPieceType.Blocker || piece.GetBoardPieceType () == BoardPieceType.Gate) == true) {
						isSizePiece = false;
					}
					// A piece is scaled only when its group matches secondPhase.
					if (secondPhase == isSizePiece) {
						originalSize = boardCellSizes [i] [j] [k];
						Vector3 rand = boardCellRandoms [i] [j] [k];
						rand += new Vector3 (-0.5f, -0.5f, -0.5f);
						// With all three random numbers at 0.5 the offsets vanish: progress 0.5
						// gives localTimeFactor 0.5 and scale = amplitude * sin(0.5^A * PI * B) *
						// 0.5 + 0.5. Progress 0 gives scale 0 for a positive A, and progress 1
						// gives exactly 1.
						float localTimeFactor = Mathf.Pow (size, (1 + rand.x * buildingParamTimeRange));
						float a = buildingParamA + rand.y * buildingParamARange;
						float b = buildingParamB + rand.z * buildingParamBRange;
						float scaleFactor = (buildingEffectAmplitude * Mathf.Sin ((Mathf.Pow (localTimeFactor, a)) * Mathf.PI * b)) * (1 - localTimeFactor) + localTimeFactor;
						// Detonators scale towards 1 rather than the recorded size; a detonator
						// placed from the toolbar on a cell that was empty at load would otherwise
						// find 0 there.
						if (piece.GetBoardPieceType () == BoardPieceType.Detonator) {
							originalSize = 1.0f;
						}
						piece.transform.localScale = new Vector3 (originalSize * scaleFactor, originalSize * scaleFactor, 1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Jumps both groups and the toolbar straight to scale 0 and marks the board invisible, with no
	/// animation.
	/// </summary>
	private void HideAllGameElements() {
		ScaleBoard (0, false);
		toolbar.ScaleToolbar (0);
		ScaleBoard (0, true);
		toolbar.ScaleToolbarDetonators (0);
		buildingState = BoardBuildingStates.BOARD_INVICIBLE;
	}

	/// <summary>
	/// Jumps everything to full size and marks the board playing, with no animation.
	/// </summary>
	private void ShowAllGameElements(){
		ScaleBoard (1, false);
		toolbar.ScaleToolbar (1);
		ScaleBoard (1, true);
		toolbar.ScaleToolbarDetonators (1);
		buildingState = BoardBuildingStates.BOARD_PLAYING;
	}

	/// <summary>
	/// Runs when the key effect reaches the counter: the counter shows the new total with its
	/// "keyAdded" animation, then the summary is opened.
	/// </summary>
	public void OnKeyCounterEffectHit(){
		keyCounter.UpdateText ();
		keyCounter.GetComponent<Animator> ().SetTrigger ("keyAdded");
		applicationModel.PlaySound (keyStrikeSound);
		ShowFinalSummary ();
	}

	/// <summary>
	/// Sends the key effect from the star's cell to the key counter, whose transform position is
	/// treated as a screen point and converted to world coordinates. The time until
	/// OnKeyCounterEffectHit is distance over speed, counted down in Update; for example, 6 world
	/// units at speed 3 gives 2 seconds.
	/// </summary>
	public void CreateKeyCounterEffect(){
		if (!isLevelWithBonus) {
			return;
		}
		Vector3 keyCounterPositionWorld = Camera.main.ScreenToWorldPoint (keyCounter.transform.position);

		// The star must still be stored at its loaded cell in the main layer.
		Vector3 startingPosition = board [BOARD_LAYER_MAIN] [bonusPositionY] [bonusPositionX].transform.position;

		GameObject effect = Instantiate (applicationModel.IsSmallScreenDevice () ? keyStrikeEffectMobile : keyStrikeEffectPC, startingPosition, Quaternion.identity, null) as GameObject;
		EffectSettings effectSettings = effect.GetComponent<EffectSettings> ();
		effectSettings.UseMoveVector = true;
		effectSettings.MoveVector = keyCounterPositionWorld - startingPosition;
		keyCounterEffectTimeToLive = effectSettings.MoveVector.magnitude / effectSettings.MoveSpeed;

		Renderer[] renderers = effect.GetComponentsInChildren<Renderer> ();
		//set renderer to top layer
		foreach (Renderer r in renderers) {
			// The effect's renderers are moved to the "Effects" sorting layer so it draws above
			// the board.
			r.sortingLayerName = "Effects";
		}
	}

	/// <summary>
	/// Places a movable detonator from the toolbar on each empty cell where the hint table expects
	/// one, going through EmptyFieldClicked so tutorial checks and undo records apply. Arrow
	/// detonators are turned to the hinted direction, and the light is then recomputed with
	/// animation and a win check.
	/// </summary>
	private void SolveHintTable(){
		for (int j = 0; j < cellsCountY; j++) {
			for (int i = 0; i < cellsCountX; i++) {
				BoardPieceCharSignature hint = this.hintTable [j] [i];
				if (hint >= BoardPieceCharSignature.MovableDetonatorMirrorUp && hint <= BoardPieceCharSignature.MovableDetonatorCrossDown) {					
					BoardPiece piece = this.board [BOARD_LAYER_MAIN] [j] [i];
					if (piece == null) {
						//set detonator to board
						DetonatorScript detonator = toolbar.RetrieveDetonator ((int)DetonatorScript.CharSignatureToDetonatorTypeForMovableDetonator (hint), false);
						BoardPiece floorPiece = GetBoardPiece (BOARD_LAYER_FLOOR, i, j);
						EmptyFieldClicked ((EmptyFieldScript)floorPiece, detonator);

						//set direction
						if (detonator.GetDetonatorType() == DetonatorType.ArrowDetonator 
							|| detonator.GetDetonatorType() == DetonatorType.MirrorArrowDetonator) {
							detonator.SetDirection (DetonatorScript.CharSignatureToDirectionForMovableDetonator (hint));
						}
					}
				}
			}
		}
		UpdateLights (false, false);
	}

	/// <summary>
	/// Called every frame from Update. The charge rises from 0 to 1 over hintLoadingTime seconds (5
	/// seconds at 60 frames per second adds 1/300 per frame); reaching 1 plays the loaded sound and
	/// starts a blink.
	/// </summary>
	private void UpdateHintButtonProgress() {
		//load hints
		if (hintCurrentLoad < 1) {
			hintCurrentLoad += Time.deltaTime/hintLoadingTime;
			if (hintCurrentLoad >= 1) {
				hintCurrentLoad = 1;
				applicationModel.PlaySound (hintLoadedSound);
				hintButtonBlinkCurrentTime = 0;
			}
		}

		//set the new values
		HintButton[] hints = hintButton.GetComponentsInChildren<HintButton> ();
		foreach (HintButton hint in hints) {
			hint.SetHintValue (hintCurrentLoad);
		}

		//blink if needed
		if (hintButtonBlinkCurrentTime < 1) {
			// The blink clock runs from 0 to 1 second and stops there. With hintButtonBlinkTime 1
			// and size 0.2, scale = 1 + 0.2 * sin(2 * PI * t) is 1.2 at 0.25 seconds and back to 1
			// at 0.5 and 1 second.
			hintButtonBlinkCurrentTime += Time.deltaTime;
			if (hintButtonBlinkCurrentTime >= 1) {
				hintButtonBlinkCurrentTime = 1;
			}
			float dif = hintButtonBlinkCurrentTime/ hintButtonBlinkTime;
			float size = 1f + hintButtonBlinkSize * Mathf.Sin (dif * 2 * Mathf.PI);
			hints = hintButton.GetComponentsInChildren<HintButton> ();
			foreach (HintButton hint in hints) {
				hint.ScaleHint (size);
			}
		}
	}

	/// <summary>
	/// Shows a hint detonator of the hinted type on the cell; it is parented to the board but is
	/// neither stored in the board array nor given a grid position.
	/// </summary>
	private void CreateHint(int x, int y, BoardPieceCharSignature type) {
		Vector3 pos = GetPiecePosition (cellsCountX, cellsCountY, x, y, 0f);
		GameObject newObject = Instantiate (detonatorPrefab, pos, detonatorPrefab.transform.rotation, gameObject.transform) as GameObject;
		DetonatorScript detonator = (DetonatorScript)newObject.GetComponent<BoardPiece>();		
		detonator.SetDetonatorTypeAndDirection (type);
		detonator.SetParent (this);
		detonator.SetHint (true);
		hintDetonator = detonator;
		applicationModel.PlaySound (hintSound);
	}

	/// <summary>
	/// Needs a full charge (otherwise only the not-loaded sound plays) and no hint already shown;
	/// the charge is spent only when GetHint finds a cell.
	/// </summary>
	public void CreateHint() {
		if (hintCurrentLoad < 1) {
			applicationModel.PlaySound (hintNotLoadedYetSound);
			return;
		}
		if (hintDetonator) {
			return;
		}

		//try to creatively create hint if there is an detonator for that
		int x, y;
		BoardPieceCharSignature hint;
		if (GetHint (out x, out y, out hint)) {
			CreateHint (x, y, hint);
			hintCurrentLoad = 0;
		}
	}

	/// <summary>
	/// A starting point counts as lit even when neither piece on it is lit.
	/// </summary>
	public bool IsFieldLighten(int x, int y){
		BoardPiece floorPiece = board [BOARD_LAYER_FLOOR] [y] [x];
		BoardPiece mainPiece = board [BOARD_LAYER_MAIN] [y] [x];
		return ((floorPiece != null && floorPiece.IsLighten ()) || 
			(mainPiece != null && mainPiece.IsLighten ()) ||
			IsStartingPoint (x, y));
	}

	/// <summary>
	/// Finds a cell where the hint table expects a movable detonator that is not already there,
	/// trying four passes in order: lit cells with that type in the toolbar, any lit cell, any cell
	/// with that type in the toolbar, then any cell. Each pass scans rows from the top and cells
	/// from the left and returns the first match. For example, if hinted cell (2, 1) is lit but the
	/// toolbar has none of its type, and (4, 3) is dark with one available, pass 2 returns (2, 1).
	/// </summary>
	public bool GetHint(out int outX, out int outY, out BoardPieceCharSignature outHint){
		outX = -1;
		outY = -1;
		outHint = BoardPieceCharSignature.Undefined;
		//try to creatively create hint if there is an detonator for that
		//1. hint on lighten empty field which id not occupyed and exists in toolbar
		for (int j = 0; j < cellsCountY; j++) {
			for (int i = 0; i < cellsCountX; i++) {
				if (IsFieldLighten (i, j)) {
					BoardPieceCharSignature hint = this.hintTable [j] [i];
					if (hint >= BoardPieceCharSignature.MovableDetonatorMirrorUp && hint <= BoardPieceCharSignature.MovableDetonatorCrossDown) {					
						BoardPiece piece = this.board [BOARD_LAYER_MAIN] [j] [i];
						// A cell matches when it is empty or holds a detonator whose signature
						// differs from the hint.
						if (piece == null || ((DetonatorScript)piece).GetCharSignatureForMovableDetonator() != hint) {
							//detonator there is no or there is detonator without hint on that place
							int numAvailable = toolbar.GetDetonatorsCount ((int)DetonatorScript.CharSignatureToDetonatorTypeForMovableDetonator (hint));
							if (numAvailable > 0) {
								outX = i;
								outY = j;
								outHint = hint;
								return true;
							}
						}
					}
				}
			}
		}
		//2. hint on lighten empty field which id not occupyed
		for (int j = 0; j < cellsCountY; j++) {
			for (int i = 0; i < cellsCountX; i++) {
				if (IsFieldLighten (i, j)) {
					BoardPieceCharSignature hint = this.hintTable [j] [i];
					if (hint >= BoardPieceCharSignature.MovableDetonatorMirrorUp && hint <= BoardPieceCharSignature.MovableDetonatorCrossDown) {					
						BoardPiece piece = this.board [BOARD_LAYER_MAIN] [j] [i];
						if (piece == null || ((DetonatorScript)piece).GetCharSignatureForMovableDetonator() != hint) {
							outX = i;
							outY = j;
							outHint = hint;
							return true;
						}
					}
				}
			}
		}
		//3. hint on empty field which id not occupyed and exists in toolbar
		for (int j = 0; j < cellsCountY; j++) {
			for (int i = 0; i < cellsCountX; i++) {
				BoardPieceCharSignature hint = this.hintTable [j] [i];
				if (hint >= BoardPieceCharSignature.MovableDetonatorMirrorUp && hint <= BoardPieceCharSignature.MovableDetonatorCrossDown) {					
					BoardPiece piece = this.board [BOARD_LAYER_MAIN] [j] [i];
					if (piece == null || ((DetonatorScript)piece).GetCharSignatureForMovableDetonator() != hint) {
						//detonator there is no or there is detonator without hint on that place
						int numAvailable = toolbar.GetDetonatorsCount ((int)DetonatorScript.CharSignatureToDetonatorTypeForMovableDetonator (hint));
						if (numAvailable > 0) {
							outX = i;
							outY = j;
							outHint = hint;
							return true;
						}
					}
				}
			}
		}
		//4. hint on empty field which id not occupyed					
		for (int j = 0; j < cellsCountY; j++) {
			for (int i = 0; i < cellsCountX; i++) {
				BoardPieceCharSignature hint = this.hintTable [j] [i];
				if (hint >= BoardPieceCharSignature.MovableDetonatorMirrorUp && hint <= BoardPieceCharSignature.MovableDetonatorCrossDown) {					
					BoardPiece piece = this.board [BOARD_LAYER_MAIN] [j] [i];
					if (piece == null || ((DetonatorScript)piece).GetCharSignatureForMovableDetonator() != hint) {
						outX = i;
						outY = j;
						outHint = hint;
						return true;
					}
				}
			}
		}
		// When no cell matches, the outputs stay at -1, -1 and Undefined.
		return false;
	}

	public void DestroyHint(){
		if (hintDetonator) {
			Destroy (hintDetonator.gameObject);
			hintDetonator = null;
		}
	}

	/// <summary>
	/// Only clears the animator "visible" bool of these panels; their GameObjects stay active, so
	/// IsAnyPanelVisible still reports them until they are deactivated.
	/// </summary>
	public void CloseAllPanels(){
		nextLevelQuestionPanel.SetBool ("visible", false);
		summaryWithoutKeyPanel.SetBool ("visible", false);
		summaryWithKeyPanel.SetBool ("visible", false);
		unlockSegmentQuestion.SetBool ("visible", false);
		notEnoughtKeysMessage.SetBool ("visible", false);
		newStageUnlockQuestion.SetBool ("visible", false);
		summaryAreaCompletedWithKeyPanel.SetBool ("visible", false);
		summaryAreaCompletedWithoutKeyPanel.SetBool ("visible", false);
	}

	/// <summary>
	/// Shows or hides every scale-animated element under the game panel.
	/// </summary>
	public void GamePanelSetVisible(bool visible){
		ShowHideUIWithScaleAnimation[] comps = gamePanel.GetComponentsInChildren<ShowHideUIWithScaleAnimation> ();
		foreach (ShowHideUIWithScaleAnimation comp in comps) {
			if (visible) {
				comp.Show ();
			} else {
				comp.Hide ();
			}
		}
	}

	/// <summary>
	/// Buttons under the game panel follow the flag, except the hint button, which on enabling is
	/// turned on only if GetHint finds a cell. hintDisableBecauseOfGamePanelOff stops UpdateLights
	/// from re-enabling the hint while the panel is off.
	/// </summary>
	public void GamePanelSetInteractive(bool interactable){
		Button[] buttons = gamePanel.GetComponentsInChildren<Button> ();
		foreach (Button but in buttons) {
			if (but.GetComponent<HintButton> ()) {
				if (interactable) {
					hintDisableBecauseOfGamePanelOff = false;
					EnableHintButtonIfPossibleOrDisable ();
				} else {
					hintDisableBecauseOfGamePanelOff = true;
					DisableHintButton ();
				}
			} else {
				but.interactable = interactable;
			}
		}
		// The undo button is disabled again when there is nothing to undo.
		if (interactable && undoManager.GetMovesCount () == 0) {
			SetEnableUndoButton (false);
		}
		applicationModel.SetSoundButtonInteractive (interactable);
	}

	/// <summary>
	/// Deactivates every active panel GameObject, whatever its animator state, and returns false in
	/// every case.
	/// </summary>
	public bool CloseInvisiblePanels(){
		if (nextLevelQuestionPanel.gameObject.activeSelf) {
			nextLevelQuestionPanel.gameObject.SetActive (false);
		}
		if (summaryWithoutKeyPanel.gameObject.activeSelf) {
			summaryWithoutKeyPanel.gameObject.SetActive (false);
		}
		if (summaryWithKeyPanel.gameObject.activeSelf) {
			summaryWithKeyPanel.gameObject.SetActive (false);
		}
		if (unlockSegmentQuestion.gameObject.activeSelf) {
			unlockSegmentQuestion.gameObject.SetActive (false);
		}
		if (notEnoughtKeysMessage.gameObject.activeSelf) {
			notEnoughtKeysMessage.gameObject.SetActive (false);
		}
		if (newStageUnlockQuestion.gameObject.activeSelf) {
			newStageUnlockQuestion.gameObject.SetActive (false);
		}
		if (summaryAreaCompletedWithKeyPanel.gameObject.activeSelf) {
			summaryAreaCompletedWithKeyPanel.gameObject.SetActive (false);
		}
		if (summaryAreaCompletedWithoutKeyPanel.gameObject.activeSelf) {
			summaryAreaCompletedWithoutKeyPanel.gameObject.SetActive (false);
		}		
		if (rateMePanel.gameObject.activeSelf) {
			rateMePanel.gameObject.SetActive (false);
		}		
		return false;
	}

	/// <summary>
	/// Tests only whether panel GameObjects are active; Update holds back queued panels and level
	/// changes while this is true.
	/// </summary>
	public bool IsAnyPanelVisible(){
		if (nextLevelQuestionPanel.gameObject.activeSelf) {
			return true;
		}
		if (summaryWithoutKeyPanel.gameObject.activeSelf) {
			return true;
		}
		if (summaryWithKeyPanel.gameObject.activeSelf) {
			return true;
		}
		if (unlockSegmentQuestion.gameObject.activeSelf) {
			return true;
		}
		if (notEnoughtKeysMessage.gameObject.activeSelf) {
			return true;
		}
		if (newStageUnlockQuestion.gameObject.activeSelf) {
			return true;
		}
		if (summaryAreaCompletedWithKeyPanel.gameObject.activeSelf) {
			return true;
		}
		if (summaryAreaCompletedWithoutKeyPanel.gameObject.activeSelf) {
			return true;
		}		
		if (rateMePanel.gameObject.activeSelf) {
			return true;
		}		
		return false;
	}

	/// <summary>
	/// Tutorials report completion to the tutorial instead; otherwise the board is frozen and
	/// Update opens the question once no panel is active.
	/// </summary>
	public void ShowNextLevelQuestionPanel(){
		if (IsTutorial ()) {
			tutorial.LevelComplete ();
		} else {
			FreezeLevel (true);
			nextLevelQuestionPanelToShow = true;
			GamePanelSetVisible (false);
		}
	}

	/// <summary>
	/// With hideBoardBeforeSummary, the first call starts hiding the board and Update calls again
	/// once it is invisible. Without it, the summary is queued at once and the board starts hiding.
	/// The summary panels open only when the board is invisible.
	/// </summary>
	public void ShowFinalSummary(){
		// The local flag starts false and is not changed, so every non-tutorial call enters the
		// block below.
		bool isAnyPanelVisible = false;
		if (IsTutorial ()) {
			tutorial.LevelComplete ();
		} else {
			if (!isAnyPanelVisible) {
				FreezeLevel (true);
				undoManager.Lock ();
				GamePanelSetVisible (false);
				if (hideBoardBeforeSummary && !toShowSummary) {						
					applicationModel.PlaySound (startHidingSound);
					buildingState = BoardBuildingStates.BOARD_HIDING_PHASE1;
					toShowSummary = true;
				} else {
					toShowSummary = false;
					if (!hideBoardBeforeSummary) {
						applicationModel.PlaySound (startHidingSound);
						buildingState = BoardBuildingStates.BOARD_HIDING_PHASE1;
					}
					// A level with a star gets the with-key summary; otherwise the key pad is
					// hidden in the without-key summary.
					if (isLevelWithBonus) {
						summaryWithKeyPanelToShow = true;
						applicationModel.PlaySound (levelCompleteWithKeySound);
					} else {
						summaryWithoutKeyPanelToShow = true;
						keyPadObject.SetActive (false);
						applicationModel.PlaySound (levelCompleteWithoutKeySound);
					}
				}
			}
		}
	}

	/// <summary>
	/// Closes the question shown after a win without the star and returns to play, so the player
	/// can still light the star.
	/// </summary>
	public void ContinueLevelButtonClicked(){
		nextLevelQuestionPanel.SetBool ("visible", false);
		UnfreezeLevel (true);
		GamePanelSetInteractive (true);
		GamePanelSetVisible (true);
	}

	/// <summary>
	/// Accepts the win without the star: queues the without-key summary with the key pad shown and
	/// starts hiding the board; Update opens the summary once the board is invisible.
	/// </summary>
	public void AcceptWinWithoutBonusButtonClicked(){
		nextLevelQuestionPanel.SetBool ("visible", false);
		summaryWithoutKeyPanelToShow = true;
		keyPadObject.SetActive (true);
		applicationModel.PlaySound (levelCompleteWithoutKeySound);
		applicationModel.PlaySound (startHidingSound);
		buildingState = BoardBuildingStates.BOARD_HIDING_PHASE1;
	}

	/// <summary>
	/// Tutorial levels left this way are marked as skipped or passed.
	/// </summary>
	public void MainMenuClicked(){
		if (IsTutorial ()) {
			tutorial.TurnOff ();
		}
		CloseAllPanels ();
		//unlock key counter
		if (keyCounter) {
			keyCounter.Show();
		}

		//if tutorial clicked mark it as skiped or passed
		if (this.IsTutorial()) {
			applicationModel.TutorialSkippedOrPassed ();
		}

		applicationModel.CloseGame (false);
	}

	public void SkipTutorialButtonClicked() {
		// Ignored until the board is fully shown.
		if (buildingState != BoardBuildingStates.BOARD_PLAYING) {
			return;
		}
		skipTutorialUsed = true;
		applicationModel.StopVoice ();
		if (IsTutorial()) {
			tutorial.TurnOff ();			
		}
		NextLevel ();
	}

	/// <summary>
	/// Shows the story avatar with the localized text for textKey and restarts the screen-circle
	/// effect from zero circles and radius. The board stays frozen and the game panel disabled
	/// until StoryPlayButtonPressed.
	/// </summary>
	public void StartStoryAvatar(string textKey) {
		storyAvatar.SetBool ("visible", true);
		ShowHideUIWithScaleAnimation[] comps = storyPanel.GetComponentsInChildren<ShowHideUIWithScaleAnimation> ();
		foreach (ShowHideUIWithScaleAnimation comp in comps) {
			comp.Show();
		}
		storyAvatarText.key = textKey;
		storyAvatarText.UpdateText(SmartLocalization.LanguageManager.Instance);
		screenCircle.enabled = true;
		screenCircle.circlesCount = 0;
		screenCircle.drawLine = false;
		screenCircle.circleRadious = 0;
		screenCircle.desiredEffectFactor = 1;
		FreezeLevel (true);
		GamePanelSetInteractive (false);
	}

	/// <summary>
	/// Reverses StartStoryAvatar: hides the avatar and play button, stops the voice, fades the
	/// screen circle towards 0 and gives control back.
	/// </summary>
	public void StoryPlayButtonPressed() {
		storyAvatar.SetBool ("visible", false);
		applicationModel.StopVoice ();

		ShowHideUIWithScaleAnimation[] comps = storyPlayButton.GetComponentsInChildren<ShowHideUIWithScaleAnimation> ();
		foreach (ShowHideUIWithScaleAnimation comp in comps) {
			comp.Hide();
		}
		screenCircle.desiredEffectFactor = 0;
		UnfreezeLevel ();
		GamePanelSetInteractive (true);
	}

	/// <summary>
	/// Decides what follows a finished level, in priority order: the end of the game after the last
	/// level of the last stage, a stage-complete panel with or without keys, the new-stage
	/// question, the rate-me panel, and otherwise the next level. PlayerStayInThisStage and
	/// RateMeClose call this again after their panel closes.
	/// </summary>
	public void NextLevel(){		 
		if (applicationModel.IsLastLevelInCurrentStage() && applicationModel.IsLastStage()) {
			summaryWithoutKeyPanel.SetBool ("visible", false);
			summaryWithKeyPanel.SetBool ("visible", false);
			applicationModel.ClearStageCompleteMessagesFlags ();
			applicationModel.CloseGame (true);
		} else if (applicationModel.IsStageCompleteWithBonusMessageToShow()) {
			summaryWithoutKeyPanel.SetBool ("visible", false);
			summaryWithKeyPanel.SetBool ("visible", false);
			newAreaWithKeyToShow = true;
		} else if (applicationModel.IsStageCompletedMessageToShow()) {
			summaryWithoutKeyPanel.SetBool ("visible", false);
			summaryWithKeyPanel.SetBool ("visible", false);
			newAreaWithoutKeyToShow = true;
		} else if (applicationModel.IsStageUnlockMessageToShow()) {
			summaryWithoutKeyPanel.SetBool ("visible", false);
			summaryWithKeyPanel.SetBool ("visible", false);
			newStageUnlockQuestionToShow = true;
			newAreaNameText.key = applicationModel.GetNextStageName();
			newAreaNameText.UpdateText (SmartLocalization.LanguageManager.Instance);
		} else if (applicationModel.IsRateMeMessageToShow()) {
			summaryWithoutKeyPanel.SetBool ("visible", false);
			summaryWithKeyPanel.SetBool ("visible", false);
			rateMeToShow = true;
		} else if (!toNextLevelPhase1 && !toNextLevelPhase2 && applicationModel.IncrementCurrentLevel ()) {
			summaryWithoutKeyPanel.SetBool ("visible", false);
			summaryWithKeyPanel.SetBool ("visible", false);
			GamePanelSetVisible (false);
			// An already invisible board skips the hiding step.
			if (buildingState == BoardBuildingStates.BOARD_INVICIBLE) {
				toNextLevelPhase2 = true;
			} else {
				toNextLevelPhase1 = true;
			}
		}
	}

	/// <summary>
	/// The flag stops a second click from acting twice; Update performs the unlock once no panel is
	/// active.
	/// </summary>
	public void NextSegmentUnlockClicked(){		
		if (!toNextSegment) {
			unlockSegmentQuestion.SetBool ("visible", false);
			applicationModel.PlaySound (segmentUnlockSound);
			toNextSegment = true;
		}
	}

	public void UnlockNextSegmentQuestion(int price){	
		summaryWithoutKeyPanel.SetBool ("visible", false);
		summaryWithKeyPanel.SetBool ("visible", false);
		// The price fills both the localized message's value and the plain price text.
		unlockSegmentText.values = new string[]{ "" + price };
		unlockSegmentPriceText.text = ""+price;
		unlockSegmentQuestionToShow = true;
		GamePanelSetVisible (false);
	}

	public void NotEnoughtKeysForNextSegment(int price){	
		summaryWithoutKeyPanel.SetBool ("visible", false);
		summaryWithKeyPanel.SetBool ("visible", false);
		notEnoughtKeysText.values = new string[]{ ""+price+""};
		notEnoughtKeysMessageToShow = true;
		GamePanelSetVisible (false);
	}

	public void PlayerStayInThisStage(){
		newStageUnlockQuestion.SetBool ("visible", false);
		NextLevel ();
	}

	/// <summary>
	/// Closes the area-complete panel and advances the level; the return value of
	/// IncrementCurrentLevel is not used here.
	/// </summary>
	public void CompleteAreaWithKeysClicked(){
		summaryAreaCompletedWithKeyPanel.SetBool ("visible", false);
		applicationModel.StopVoice ();
		applicationModel.IncrementCurrentLevel ();
	}

	public void CompleteAreaWithoutKeysClicked(){
		summaryAreaCompletedWithoutKeyPanel.SetBool ("visible", false);
		applicationModel.StopVoice ();
		applicationModel.IncrementCurrentLevel ();
	}
		
	public void RateMeClose() {
		rateMePanel.SetBool ("visible", false);
		NextLevel ();
	}

	public void SoundButtonClicked(){
		// Ignored while the audio panel is open or the level is being destroyed.
		if (audioPanel.activeSelf || toDestroyLevel) {
			return;
		}
		GamePanelSetInteractive (false);
		GamePanelSetVisible (false);
		FreezeLevel (true);
		// The board is hidden at once rather than animated, which also sets the state to
		// invisible.
		HideAllGameElements ();
		if (IsTutorial ()) {
			tutorial.HideTutorial ();
		}
		audioPanel.SetActive (true);
		ShowHideUIWithScaleAnimation[] comps = audioPanel.GetComponentsInChildren<ShowHideUIWithScaleAnimation> (true);
		foreach (ShowHideUIWithScaleAnimation comp in comps) {
			// Only components that are active and enabled are shown.
			if (comp.isActiveAndEnabled) {
				comp.Show();
			}
		}
		audioPanelIsVisible = true;
	}

	public void BackFromAudioPanelClicked(){
		GamePanelSetInteractive (true);
		GamePanelSetVisible (true);
		UnfreezeLevel (true);
		// Restores full size at once and sets the state to playing; Update also calls this to
		// close the audio panel before a win question.
		ShowAllGameElements ();
		if (IsTutorial ()) {
			tutorial.ShowTutorial ();
		}
		ShowHideUIWithScaleAnimation[] comps = audioPanel.GetComponentsInChildren<ShowHideUIWithScaleAnimation> (true);
		foreach (ShowHideUIWithScaleAnimation comp in comps) {
			if (comp.isActiveAndEnabled) {
				comp.Hide();
			}
		}
		audioPanel.SetActive (false);
		audioPanelIsVisible = false;
	}

	/// <summary>
	/// Picks the orthographic size that fits the grid, borders and toolbar. For example, a 6 by 8
	/// grid of unit cells with topBorderSize 1, sideBorderSize 0.5 and a horizontal toolbar 2 high
	/// needs 7 by 11 units, assuming the toolbar itself is smaller. On a 1920 by 1080 screen,
	/// fitting the width needs 0.5 * 7 * 0.5625 = 1.97 and fitting the height 5.5, so 5.5 is used
	/// before clamping.
	/// </summary>
	void SetCamera(){
		float needToScreenWidth = cellsCountX * cellWidth;
		float needToScreenHeight = cellsCountY * cellHeight + topBorderSize;
		// A vertical toolbar is reserved on both sides, at least sideBorderSize each, and the top
		// border is counted a second time; the camera is centred vertically.
		if (toolbar.IsVertical ()) {
			float tbWidth = (toolbar.minimumWidth > sideBorderSize) ? toolbar.minimumWidth : sideBorderSize;
			needToScreenWidth += tbWidth*2f;
			needToScreenHeight += topBorderSize;
			mainCamera.transform.position = new Vector3 (mainCamera.transform.position.x, 
				0, 
				mainCamera.transform.position.z);
		} else {
			// For a horizontal toolbar, the side borders are added to the width and the toolbar's
			// minimum height to the height; the camera is centred horizontally.
			needToScreenWidth += sideBorderSize*2f;
			needToScreenHeight += toolbar.minimumHeight;
			mainCamera.transform.position = new Vector3 (0, 
				mainCamera.transform.position.y, 
				mainCamera.transform.position.z);
		}
		// The toolbar's own size is a lower limit for the needed area.
		if (toolbar.GetWidth () > needToScreenWidth) {
			needToScreenWidth = toolbar.GetWidth ();
		}
		if (toolbar.GetHeight () > needToScreenHeight) {
			needToScreenHeight = toolbar.GetHeight ();
		}
		//camera size is in vertical dimension
		float cameraSizeToFitWidth = 0.5f * needToScreenWidth * (mainCamera.GetPixelHeight () / mainCamera.GetPixelWidth ());
		float cameraSizeToFitHeight = 0.5f * needToScreenHeight;
		// The larger of the two sizes is used so both directions fit.
		if (cameraSizeToFitWidth > cameraSizeToFitHeight) {
			mainCamera.SetSize (cameraSizeToFitWidth);
		} else {
			mainCamera.SetSize (cameraSizeToFitHeight);
		}
		if (mainCamera.GetSize () < minCameraSize / 2f) {
			mainCamera.SetSize (minCameraSize / 2f);
		}
		if (mainCamera.GetSize () > maxCameraSize / 2f) {
			mainCamera.SetSize (maxCameraSize / 2f);
		}

		//camera and its background
		mainCamera.UpdateBackgroundPosition ();
	}

	/// <summary>
	/// Clears blinking and rotators on every detonator in the main layer, and the toolbar's
	/// selection when asked.
	/// </summary>
	public void ClearSelection(bool toolbarToo){
		for (int i = 0; i < cellsCountY; i++) {
			for (int j = 0; j < cellsCountX; j++) {
				BoardPiece piece = board[BOARD_LAYER_MAIN][i][j];
				if (piece != null && piece.GetBoardPieceType () == BoardPieceType.Detonator) {
					DetonatorScript detonator = (DetonatorScript)piece;
					if (detonator.IsBlinking ()) {
						detonator.ClearBlinking (false);
					}
					if (detonator.HasRotators ()) {
						detonator.ClearRotators ();
					}
				}
			}
		}
		if (toolbarToo) {
			toolbar.ClearSelection (false);
		}
	}

	/// <summary>
	/// A blinking board detonator counts as a selection; the toolbar is asked only when
	/// toolbarTestToo is set.
	/// </summary>
	public bool IsAnySelected(bool toolbarTestToo){
		for (int i = 0; i < cellsCountY; i++) {
			for (int j = 0; j < cellsCountX; j++) {
				BoardPiece piece = board[BOARD_LAYER_MAIN][i][j];
				if (piece != null && piece.GetBoardPieceType () == BoardPieceType.Detonator) {
					DetonatorScript detonator = (DetonatorScript)piece;
					if (detonator.IsBlinking ()) {
						return true;
					}
				}
			}
		}
		if (toolbarTestToo) {
			return toolbar.IsAnySelected (false);
		}
		return false;
	}

	/// <summary>
	/// Arguments are x, y, but the array is indexed [layer][y][x].
	/// </summary>
	public BoardPiece GetBoardPiece(int layer, int x, int y){
		return board [layer] [y] [x];
	}

	/// <summary>
	/// Writes the main layer only; the piece's own grid position is not updated here.
	/// </summary>
	public void SetBoard(int x, int y, BoardPiece piece){
		this.board[BOARD_LAYER_MAIN][y][x] = piece;
	}

	/// <summary>
	/// The cell must hold a detonator; it is removed from the array and given grid position -1, -1
	/// to mark that it is off the board.
	/// </summary>
	public DetonatorScript RetrieveDetonator(int x, int y) {
		DetonatorScript ret = (DetonatorScript)this.board [BOARD_LAYER_MAIN] [y] [x];
		ret.ClearBlinking (false);
		SetBoard (x, y, null);
		ret.SetPosOnGrid (-1, -1);
		return ret;
	}

	/// <summary>
	/// Removes and returns the first blinking detonator in row order, with its former cell in the
	/// outputs, or null with -1, -1.
	/// </summary>
	public DetonatorScript RetrieveBlinkingDetonator(out int outX, out int outY) {
		for (int i = 0; i < cellsCountY; i++) {
			for (int j = 0; j < cellsCountX; j++) {
				BoardPiece piece = board[BOARD_LAYER_MAIN][i][j];
				if (piece != null && piece.GetBoardPieceType () == BoardPieceType.Detonator) {
					DetonatorScript detonator = (DetonatorScript)piece;
					if (detonator.IsBlinking ()) {
						outX = j;
						outY = i;
						return RetrieveDetonator (j, i);
					}
				}
			}
		}
		outX = -1;
		outY = -1;
		return null;
	}

	/// <summary>
	/// The detonator being dragged, which is out of the board array meanwhile; SetFreezeLevel
	/// cancels the drag, and Update waits for this to be null before the win-without-bonus
	/// question.
	/// </summary>
	private DetonatorScript draggingDetonator;

	/// <summary>
	/// Only the array cell is cleared; the detonator's own grid position is not changed here, and
	/// DragReplace reads it as the source cell.
	/// </summary>
	public void DettachDetonator(int x, int y, DetonatorScript draggingDetonator) {
		SetBoard (x, y, null);
		this.draggingDetonator = draggingDetonator;
	}

	public void AttachDetonator(DetonatorScript detonator) {
		draggingDetonator = null;
		SetBoard (detonator.GetPosOnGridX(), detonator.GetPosOnGridY(), detonator);
	}

	/// <summary>
	/// Swaps the main pieces of two cells, moving each to the other cell's floor field position and
	/// keeping its z, so both cells need a floor field. No undo move is recorded here.
	/// </summary>
	public void Replace(int fromX, int fromY, int toX, int toY) {
		BoardPiece source = this.board [BOARD_LAYER_MAIN] [fromY] [fromX];
		BoardPiece dest = this.board [BOARD_LAYER_MAIN] [toY] [toX];
		BoardPiece sourceFiled = this.board [BOARD_LAYER_FLOOR] [fromY] [fromX];
		BoardPiece destField = this.board [BOARD_LAYER_FLOOR] [toY] [toX];
		Vector3 sourcePosition = sourceFiled.transform.position;
		Vector3 destPosition = destField.transform.position;

		SetBoard (toX, toY, source);
		SetBoard (fromX, fromY, dest);
		if (source) {
			source.SetPosOnGrid (toX, toY);			
			source.transform.position = new Vector3 (destPosition.x,destPosition.y, source.transform.position.z);
		}
		if (dest) {
			dest.SetPosOnGrid (fromX, fromY);
			dest.transform.position = new Vector3 (sourcePosition.x, sourcePosition.y, dest.transform.position.z);
		}
	}

	public void TakeBlinkingDetonatorToToolbar() {
		toolbar.AddDetonator(null, true);
	}

	/// <summary>
	/// Moves the blinking movable detonator found in another cell into boardPiece's cell, swapping
	/// the two; a floor field target (type None) leaves the source cell empty. Returns true when
	/// the move was made or the tutorial refused it, and false when no blinking movable detonator
	/// exists.
	/// </summary>
	public bool Replace(BoardPiece boardPiece) {
		int x = boardPiece.GetPosOnGridX ();
		int y = boardPiece.GetPosOnGridY ();
		//search the board
		for (int i = 0; i < cellsCountY; i++) {
			for (int j = 0; j < cellsCountX; j++) {
				if (j == x && i == y) {
					continue;
				}
				BoardPiece piece = this.board [BOARD_LAYER_MAIN] [i] [j];
				if (piece != null && piece.GetBoardPieceType () == BoardPieceType.Detonator) {
					DetonatorScript detonator = (DetonatorScript)piece;
					if (!detonator.IsMovable ()) {
						continue;
					}
					if (detonator.IsBlinking ()) {
						// A tutorial refusal still counts as handled, so nothing is moved and true
						// is returned.
						if (!tutorial.DetonatorEnterOnBoardField (j, i, detonator.detonatorType, detonator.detonatorDirection,
							x, y)) {
							return true;
						}
						detonator.ClearBlinking (false);					
						Vector3 sourcePos = detonator.transform.position;
						Vector3 destPos = boardPiece.transform.position;
						if (boardPiece.GetBoardPieceType () == BoardPieceType.None) {
							boardPiece = null;
						}
						SetBoard (j, i, boardPiece);
						SetBoard (x, y, detonator);
						if (boardPiece) {
							boardPiece.SetPosOnGrid (j, i);
							boardPiece.transform.position = new Vector3 (sourcePos.x, sourcePos.y, boardPiece.transform.position.z);
						}
						detonator.SetPosOnGrid (x, y);
						detonator.transform.position = new Vector3 (destPos.x, destPos.y, detonator.transform.position.z);
						//set undo data
						BoardMove move = new BoardMove ();
						// Recorded as a board-to-board move so undo can move it back; the
						// detonator then shows its rotators.
						move.moveType = BoardMove.BoardMoveType.MOVE_BOARD_TO_BOARD;
						move.fromX = j;
						move.fromY = i;
						move.toX = x;
						move.toY = y;
						undoManager.AddMove (move);
						SetEnableUndoButton (true);
						ClearSelection (toolbarToo: true);
						detonator.StartRotators (true);
						applicationModel.PlaySound (addDetonatorSound);
						return true;
					}
				}
			}
		}

		return false;
	}

	public bool IsEmptyField(int x, int y) {
		BoardPiece piece = this.board [BOARD_LAYER_MAIN] [y] [x];
		return (piece == null);
	}

	/// <summary>
	/// Places a detonator on an empty cell, provided the cell is empty and the tutorial allows the
	/// click. The detonator passed in, or else the toolbar's blinking one, is placed and recorded
	/// for undo; with neither, a blinking detonator on the board is moved here through Replace.
	/// </summary>
	public void EmptyFieldClicked(EmptyFieldScript emptyPiece, DetonatorScript pieceFromToolbar) {
		int x = emptyPiece.GetPosOnGridX ();
		int y = emptyPiece.GetPosOnGridY ();
		if (!IsEmptyField (x,y)) {
			//allow to set detonator only on empty spot
			return;
		}
		if (!tutorial.EmptyFieldClicked (x, y)) {
			return;
		}
		if (pieceFromToolbar == null) {
			pieceFromToolbar = toolbar.RetrieveBlinkingDetonator ();
		}
		if (pieceFromToolbar) {
			pieceFromToolbar.ClearBlinking (false);
			// A detonator the tutorial refuses goes back to the toolbar.
			if (!tutorial.DetonatorEnterOnBoardField (-1, -1, pieceFromToolbar.detonatorType, pieceFromToolbar.detonatorDirection, 
				x, y)) {
				//vrati detonator nazad ak nemoze byt
				toolbar.AddDetonator (pieceFromToolbar, false);
				return;
			}
			// z 0 keeps the detonator in front of the floor field at z 1.
			pieceFromToolbar.transform.position = new Vector3 (emptyPiece.transform.position.x, 
				emptyPiece.transform.position.y, 
				0);
			pieceFromToolbar.SetPosOnGrid (x, y);
			SetBoard (x, y, pieceFromToolbar);
			pieceFromToolbar.SetParent (this);
			toolbar.DetonatorLeaveToolbar (pieceFromToolbar.GetDetonatorType ());

			BoardMove move = new BoardMove ();
			move.moveType = BoardMove.BoardMoveType.MOVE_TOOLBAR_TO_BOARD;
			move.fromSlot = pieceFromToolbar.GetDetonatorType ();
			move.toX = x;
			move.toY = y;
			undoManager.AddMove (move);
			SetEnableUndoButton (true);
			ClearSelection (toolbarToo: true);
			pieceFromToolbar.StartRotators (true);
			applicationModel.PlaySound (addDetonatorSound);
		} else {
			Replace (emptyPiece);
		}
	}

	/// <summary>
	/// Puts a toolbar detonator in place of the board detonator targetPiece, which goes to the
	/// toolbar. The source is either passed in and taken out of the toolbar by type, or is the
	/// toolbar's blinking detonator. Returns false only when there is no source; a tutorial refusal
	/// returns true after clearing the blinking.
	/// </summary>
	public bool SwapToolbarWithGrid(DetonatorScript sourcePiece, DetonatorScript targetPiece){
		int x = targetPiece.GetPosOnGridX ();
		int y = targetPiece.GetPosOnGridY ();
		//vzdy preosunut blikajuci detonator normalne
		if (sourcePiece) {
			if (!tutorial.DetonatorEnterOnBoardField (-1, -1, sourcePiece.detonatorType, sourcePiece.detonatorDirection, x, y)) {
				sourcePiece.ClearBlinking (false);
				return true;
			}
			toolbar.RetrieveDetonator ((int)sourcePiece.GetDetonatorType (), false);
		} else {
			sourcePiece = toolbar.RetrieveBlinkingDetonator ();
			if (sourcePiece) {
				if (!tutorial.DetonatorEnterOnBoardField (-1, -1, sourcePiece.detonatorType, sourcePiece.detonatorDirection, x, y)) {
					sourcePiece.ClearBlinking (false);
					toolbar.AddDetonator (sourcePiece, false);
					return true;
				}
			} else {
				return false;
			}
		}		
		Directions targetDirection = targetPiece.GetDetonatorDirection ();
		sourcePiece.ClearBlinking (false);
		sourcePiece.transform.position = targetPiece.transform.position;
		sourcePiece.SetPosOnGrid (x, y);
		SetBoard (x, y, sourcePiece);
		sourcePiece.SetParent (this);
		toolbar.DetonatorLeaveToolbar (sourcePiece.GetDetonatorType ());
		toolbar.AddDetonator (targetPiece, false);
		BoardMove move = new BoardMove ();
		move.moveType = BoardMove.BoardMoveType.MOVE_TOOLBAR_TO_BOARD_REPLACE;
		move.fromSlot = sourcePiece.GetDetonatorType ();
		move.toSlot = targetPiece.GetDetonatorType ();
		move.toX = x;
		move.toY = y;
		// The target's direction is stored so undo can restore it when the target returns to the
		// board.
		move.toDirection = targetDirection;
		undoManager.AddMove (move);
		SetEnableUndoButton (true);
		ClearSelection (toolbarToo: true);
		sourcePiece.StartRotators (true);
		applicationModel.PlaySound (addDetonatorSound);
		return true;
	}

	/// <summary>
	/// Drops a detonator on the floor field's cell at z 0 and stores it in the main layer; no
	/// tutorial check and no undo record are made here.
	/// </summary>
	public void DraggedToEmptyField(DetonatorScript piece, BoardPiece emptyPiece) {
		EmptyFieldScript emptyFieldScript = emptyPiece.GetComponent<EmptyFieldScript>();
		int toBoardX = emptyFieldScript.GetPosOnGridX ();
		int toBoardY = emptyFieldScript.GetPosOnGridY ();
		piece.transform.position = new Vector3 (emptyPiece.transform.position.x, emptyPiece.transform.position.y, 0);
		piece.SetPosOnGrid (toBoardX, toBoardY);
		SetBoard (toBoardX, toBoardY, piece);
		piece.SetParent (this);
		applicationModel.PlaySound (addDetonatorSound);
	}

	/// <summary>
	/// Finishes a drag onto an occupied cell once the tutorial allows it. The dragged piece's grid
	/// position is still its source cell, so the two pieces swap cells; a floor field target (type
	/// None) leaves the source cell empty. The move is recorded as board-to-board for undo.
	/// </summary>
	public void DragReplace(DetonatorScript piece, BoardPiece targetPiece) {
		int toBoardX = targetPiece.GetPosOnGridX();
		int toBoardY = targetPiece.GetPosOnGridY();
		int fromBoardX = piece.GetPosOnGridX ();
		int fromBoardY = piece.GetPosOnGridY ();
		if (!tutorial.DetonatorEnterOnBoardField (fromBoardX, fromBoardY, piece.GetDetonatorType(), piece.GetDetonatorDirection(), toBoardX, toBoardY)) {
			return;
		}
		Vector3 piecePosition = piece.transform.position;
		Vector3 targetPosition = targetPiece.transform.position;
		if (targetPiece.GetBoardPieceType () == BoardPieceType.None) {
			targetPiece = null;
		}
		SetBoard (toBoardX, toBoardY, piece);
		SetBoard (fromBoardX, fromBoardY, targetPiece);
		if (piece) {
			piece.SetPosOnGrid (toBoardX, toBoardY);
			piece.transform.position = new Vector3 (targetPosition.x, targetPosition.y, piece.transform.position.z);
		}
		if (targetPiece) {
			targetPiece.SetPosOnGrid (fromBoardX, fromBoardY);
			targetPiece.transform.position = new Vector3 (piecePosition.x, piecePosition.y, targetPiece.transform.position.z);
		}

		//set undo data
		BoardMove move = new BoardMove ();
		move.moveType = BoardMove.BoardMoveType.MOVE_BOARD_TO_BOARD;
		move.fromX = fromBoardX;
		move.fromY = fromBoardY;
		move.toX = toBoardX;
		move.toY = toBoardY;
		undoManager.AddMove (move);
		SetEnableUndoButton (true);
		ClearSelection (toolbarToo: true);
		piece.StartRotators (true);
		applicationModel.PlaySound (addDetonatorSound);
	}

	/// <summary>
	/// The tutorial decides whether a rotation is allowed.
	/// </summary>
	public bool CanRotate(int x, int y, Directions direction){
		return tutorial.Rotate (x, y, direction);
	}

	/// <summary>
	/// Records a rotation with both directions so undo can turn it back.
	/// </summary>
	public void OnRotate(int x, int y, Directions fromDirecton, Directions toDirection) {
		BoardMove move = new BoardMove();
		move.moveType = BoardMove.BoardMoveType.MOVE_ROTATE;
		move.fromDirection = fromDirecton;
		move.fromX = x;
		move.fromY = y;
		move.toDirection = toDirection;
		undoManager.AddMove (move);
		SetEnableUndoButton (true);
	}

	internal void SetEnableUndoButton(bool enable){
		Button[] buttons = undoButton.GetComponentsInChildren<Button> ();
		foreach (Button but in buttons) {
			but.interactable = enable;
		}
	}

	/// <summary>
	/// Undo stays available until the history is empty.
	/// </summary>
	public void UndoButtonPressed() {
		undoWasUsedInLevel = true;
		undoManager.Undo ();
		if (undoManager.GetMovesCount () == 0) {
			SetEnableUndoButton (false);
		}
	}

	public void SkipAnimationPressed() {
		for (int i = 0; i < BOARD_LAYERS_COUNT; i++) {
			for (int j = 0; j < cellsCountY; j++) {
				for (int k = 0; k < cellsCountX; k++) {
					BoardPiece piece = this.board [i] [j] [k];
					if (piece != null) {
						piece.SkipAnimation ();
					}
				}
			}
		}
	}

	public void DetonatorStartBlinking (DetonatorType type, int x, int y) {
		tutorial.DetonatorOnBoardStartBlinking (type, x, y);
	}

	public void DetonatorStopBlinking (DetonatorType type, int x, int y) {
		tutorial.DetonatorOnBoardStopBlinking (type, x, y);
	}

	/// <summary>
	/// The level is won when every mine is lit, no stay-aliver is lit, and, with winWithBonus,
	/// every star is lit; a board with none of these counts as won.
	/// </summary>
	private bool CheckGameWon(bool winWithBonus){
		for (int i = 0; i < cellsCountY; i++) {
			for (int j = 0; j < cellsCountX; j++) {
				BoardPiece piece = this.board [BOARD_LAYER_MAIN] [i] [j];
				if (piece != null) {
					if (piece.GetBoardPieceType () == BoardPieceType.Mine && !piece.IsLighten ()) {
						return false;
					}
					if (piece.GetBoardPieceType () == BoardPieceType.StayAliver && piece.IsLighten ()) {
						return false;
					}
					if (winWithBonus && piece.GetBoardPieceType () == BoardPieceType.Star && !piece.IsLighten ()) {
						return false;
					}					
				}
			}
		}
		return true;
	}

	/// <summary>
	/// True while any piece still has an animation pending; false when the board is destroyed.
	/// </summary>
	private bool IsAnimationWaiting(){
		if (board == null) {
			return false;
		}
		for (int i = 0; i < BOARD_LAYERS_COUNT; i++) {
			for (int j = 0; j < cellsCountY; j++) {
				for (int k = 0; k < cellsCountX; k++) {
					BoardPiece piece = this.board [i] [j] [k];
					if (piece != null && piece.IsAnimationWaiting ()) {
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Counts only cells with a floor field: a cell is lit when the field or the piece on it is
	/// lit, and otherwise a detonator on it counts as dark.
	/// </summary>
	public void CountLights(out int lightsCount, out int darkDetonatorsCount){
		lightsCount = 0;
		darkDetonatorsCount = 0;
		for (int i = 0; i < cellsCountY; i++) {
			for (int j = 0; j < cellsCountX; j++) {
				BoardPiece piece = board [BOARD_LAYER_MAIN] [i] [j];
				BoardPiece fieldPiece = board [BOARD_LAYER_FLOOR] [i] [j];
				if (fieldPiece != null) {
					if (fieldPiece.IsLighten ()) {
						lightsCount++;
					} else {
						if (piece && piece.IsLighten ()) {
							lightsCount++;
						} else {
							if (piece && piece.GetBoardPieceType () == BoardPieceType.Detonator) {
								darkDetonatorsCount++;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Stores each piece's current light as its previous value, then also marks floor fields under
	/// lit main pieces as previously lit.
	/// </summary>
	private void SaveLightenValues(bool silentMode) {
		//first reset values
		for (int i = 0; i < BOARD_LAYERS_COUNT; i++) {
			for (int j = 0; j < cellsCountY; j++) {
				for (int k = 0; k < cellsCountX; k++) {
					BoardPiece piece = this.board [i] [j] [k];
					if (piece != null) {						
						piece.SaveLightenValue ();
					}
				}
			}
		}
		//second set was lighten before for field pieces which are on maie pieces which are lighten
		for (int j = 0; j < cellsCountY; j++) {
			for (int k = 0; k < cellsCountX; k++) {
				BoardPiece fieldPiece = this.board [BOARD_LAYER_FLOOR] [j] [k];
				BoardPiece piece = this.board [BOARD_LAYER_MAIN] [j] [k];
				if (fieldPiece != null && piece != null && piece.IsLighten()) {					
					fieldPiece.SetWasLightenBefore(true);
				}
			}
		}
	}

	/// <summary>
	/// Recomputes all light from scratch. Every piece is turned off; then each starting field
	/// lights its main piece and asks a detonator there to update light through the board, or
	/// lights the field itself when it is empty. Silent mode skips animation, strikes and delays.
	/// Afterwards the win is checked unless dontCheckGameWon is set.
	/// </summary>
	public void UpdateLights(bool silentMode=false, bool dontCheckGameWon=false) {
		//zhasni
		for (int i = 0; i < BOARD_LAYERS_COUNT; i++) {
			for (int j = 0; j < cellsCountY; j++) {
				for (int k = 0; k < cellsCountX; k++) {
					BoardPiece piece = this.board [i] [j] [k];
					if (piece != null) {
						piece.Reset ();
						if (silentMode) {
							piece.SetLightenSilent (false);
						} else {
							piece.SetLighten (false, -1);
							piece.ClearStrike();
						}
					}
				}
			}
		}
		toolbar.ResetPieces ();

		for (int j = 0; j < cellsCountY; j++) {
			for (int i = 0; i < cellsCountX; i++) {
				BoardPiece fieldPiece = board [BOARD_LAYER_FLOOR] [j] [i];
				BoardPiece piece = board [BOARD_LAYER_MAIN] [j] [i];
				if (fieldPiece != null && fieldPiece.GetBoardPieceType () == BoardPieceType.None && ((EmptyFieldScript)fieldPiece).IsStartingField()) {
					if (piece != null) {
						if (silentMode) {
							piece.SetLightenSilent (true);
							if (piece.GetBoardPieceType () == BoardPieceType.Detonator) {
								((DetonatorScript)piece).UpdateLight (board, 0, 0, silentMode);
							}
						} else {
							// Starting cells light at delay 0; propagation from a detonator uses
							// the configured delay and propagation time.
							piece.SetLighten (true, 0);
							if (piece.GetBoardPieceType () == BoardPieceType.Detonator) {
								((DetonatorScript)piece).UpdateLight (board, delayBetweanLightningAndEffect, lightPropagationTime, silentMode);
							}
						}
					} else {
						if (silentMode) {
							((EmptyFieldScript)fieldPiece).SetLightenSilent (true);
						} else {
							((EmptyFieldScript)fieldPiece).SetLighten (true, 0);
						}
					}
				}
			}
		}

		//update animations
		if (!silentMode) {
			// Animations are updated only after the whole board has its new light values.
			for (int i = 0; i < BOARD_LAYERS_COUNT; i++) {
				for (int j = 0; j < cellsCountY; j++) {
					for (int k = 0; k < cellsCountX; k++) {
						BoardPiece piece = this.board [i] [j] [k];
						if (piece != null) {
							piece.UpdateAnimationState ();
						}
					}
				}
			}
		}

		if (!dontCheckGameWon) {
			
			// Full win, star included: the partial-win notice is dropped in favour of the final
			// one, freezing also cancels a drag in progress, and completion is reported unless
			// silent.
			if (CheckGameWon (true)) {
				finalWin = true;
				//make preasure that actuall win message will be shown - disable the intermediary winWithoutBonus message
				finalWinUserNeedNotify = true;
				winWithoutBonus = false;
				winWithoutBonusUserNeedNotify = false;
				//if user started dragging, the game will immediate win!
				FreezeLevel (true, silentMode);//final win
				GamePanelSetInteractive (false);
				if (!silentMode) {
					applicationModel.LevelComplete (isLevelWithBonus, !(undoWasUsedInLevel | restartWasUsedInLevel), skipTutorialUsed);
				}
			}
			// Once set, finalWin is not cleared here; ResetLevel and DestroyLevel clear it.
			if (!finalWin) {
				//try to win without star
				bool isWonWithoutBonus = CheckGameWon (false);
				if (!silentMode) {
					// A partial win is reported and noticed only on the change from not won to
					// won; losing it clears winWithoutBonus, so winning it again notifies again.
					// Silent updates leave these flags unchanged. For example, all mines lit with
					// the star dark makes CheckGameWon(true) false and CheckGameWon(false) true,
					// so LevelComplete(false, ...) is called once and Update later asks whether to
					// go on.
					if (isWonWithoutBonus && !winWithoutBonus) {						
						if (!silentMode) {
							applicationModel.LevelComplete (false, !(undoWasUsedInLevel | restartWasUsedInLevel), skipTutorialUsed);
						}
						winWithoutBonus = true;
						winWithoutBonusUserNeedNotify = true;
					}
					if (!isWonWithoutBonus) {
						winWithoutBonus = false;
					}
				}
			}
		}
		SaveLightenValues (silentMode);

		// While the game panel is off, the hint button stays disabled.
		if (!hintDisableBecauseOfGamePanelOff) {
			//disable (to notice user no hint possible and for ergonomics) or enable hint
			EnableHintButtonIfPossibleOrDisable ();
		}		
	}

	/// <summary>
	/// Enables the hint button only if GetHint finds a cell and hints are enabled for this board.
	/// </summary>
	private void EnableHintButtonIfPossibleOrDisable(){
		int dummyX, dummyY;
		BoardPieceCharSignature dummyHint;
		HintButton[] hints = hintButton.GetComponentsInChildren<HintButton> ();
		//try to creatively create hint if there is an detonator for that
		if (GetHint (out dummyX, out dummyY, out dummyHint)) {
			//hint possible
			foreach (HintButton hint in hints) {
				hint.SetEnable (hintEnable);
			}
		} else {
			foreach (HintButton hint in hints) {
				hint.SetEnable (false);
			}
		}
	}

	private void DisableHintButton(){
		HintButton[] hints = hintButton.GetComponentsInChildren<HintButton> ();
		foreach (HintButton hint in hints) {
			hint.SetEnable (false);
		}
	}

	public void OnFieldLightenUp(int x, int y){
		tutorial.FieldLightenUp (x, y);
	}

	// Update is called once per frame
	void Update () {

		// Runs every frame, so the hint charge keeps rising while the board is hidden or a panel
		// is open.
		UpdateHintButtonProgress ();
		
		//display nextLevelQuestionPanel if there aren't any other panels
		if (nextLevelQuestionPanelToShow && !IsAnyPanelVisible()) {
			// Each queued panel waits until no panel GameObject is active; the summaries and
			// area-complete panels also wait for the board to be invisible, so they never appear
			// over a board that is still shrinking.
			GamePanelSetInteractive (false);
			nextLevelQuestionPanel.gameObject.SetActive (true);
			nextLevelQuestionPanel.SetBool ("visible", true);
			nextLevelQuestionPanelToShow = false;
		}
		//display summaryWithouKey if there aren't any other panels, and no animations are in progress
		if (summaryWithoutKeyPanelToShow && !IsAnyPanelVisible() && buildingState == BoardBuildingStates.BOARD_INVICIBLE) {
			summaryWithoutKeyPanel.gameObject.SetActive (true);
			summaryWithoutKeyPanel.SetBool ("visible", true);
			summaryWithoutKeyPanelToShow = false;
		}
		//display summaryWithKey if there aren't any other panels, and no animations are in progress
		if (summaryWithKeyPanelToShow && !IsAnyPanelVisible() && buildingState == BoardBuildingStates.BOARD_INVICIBLE) {
			summaryWithKeyPanel.gameObject.SetActive (true);
			summaryWithKeyPanel.SetBool ("visible", true);
			summaryWithKeyPanelToShow = false;
		}
		//display newAreaWithoutKey if there aren't any other panels, and no animations are in progress
		if (newAreaWithoutKeyToShow && !IsAnyPanelVisible() && buildingState == BoardBuildingStates.BOARD_INVICIBLE) {
			summaryAreaCompletedWithoutKeyPanel.gameObject.SetActive (true);
			summaryAreaCompletedWithoutKeyPanel.SetBool ("visible", true);
			applicationModel.PlayVoiceOfGivenPanel (summaryAreaCompletedWithoutKeyPanel.gameObject);
			newAreaWithoutKeyToShow = false;
		}
		//display newAreaWithKey if there aren't any other panels, and no animations are in progress
		if (newAreaWithKeyToShow && !IsAnyPanelVisible() && buildingState == BoardBuildingStates.BOARD_INVICIBLE) {
			summaryAreaCompletedWithKeyPanel.gameObject.SetActive (true);
			summaryAreaCompletedWithKeyPanel.SetBool ("visible", true);
			applicationModel.PlayVoiceOfGivenPanel (summaryAreaCompletedWithKeyPanel.gameObject);
			newAreaWithKeyToShow = false;
		}
		//display unlockSegmentQuestion if there aren't any other panels, and no animations are in progress
		if (unlockSegmentQuestionToShow && !IsAnyPanelVisible()) {
			unlockSegmentQuestion.gameObject.SetActive (true);
			unlockSegmentQuestion.SetBool ("visible", true);
			unlockSegmentQuestionToShow = false;
		}
		//display notEnoughtKeysMessage if there aren't any other panels, and no animations are in progress
		if (notEnoughtKeysMessageToShow && !IsAnyPanelVisible()) {
			notEnoughtKeysMessage.gameObject.SetActive (true);
			notEnoughtKeysMessage.SetBool ("visible", true);
			notEnoughtKeysMessageToShow = false;
		}
		//display newStageUnlockQuestion if there aren't any other panels, and no animations are in progress
		if (newStageUnlockQuestionToShow && !IsAnyPanelVisible()) {
			newStageUnlockQuestion.gameObject.SetActive (true);
			newStageUnlockQuestion.SetBool ("visible", true);
			newStageUnlockQuestionToShow = false;
		}
		//display rateMe if there aren't any other panels, and no animations are in progress
		if (rateMeToShow && !IsAnyPanelVisible()) {
			rateMePanel.gameObject.SetActive (true);
			rateMePanel.SetBool ("visible", true);
			rateMeToShow = false;
		}
		//show winWithoutBonus message after level is complete and all animation stopped		
		if (winWithoutBonus && winWithoutBonusUserNeedNotify && !IsAnimationWaiting () && draggingDetonator==null) {
			// The audio panel is closed first, which restores the board, so the game panel is
			// disabled and hidden again right after.
			if (audioPanelIsVisible) {
				BackFromAudioPanelClicked ();
				GamePanelSetInteractive (false);
				GamePanelSetVisible (false);
			}
			// The question is delayed while any panel is active; the notice flag stays set until
			// the question is shown.
			if (!IsAnyPanelVisible ()) {
				ShowNextLevelQuestionPanel ();							
				winWithoutBonusUserNeedNotify = false;
			}
		}

		//show final win screen after level is complete and all animation stopped
		if (finalWin && !IsAnimationWaiting () && finalWinUserNeedNotify) {					
			// When the application model asks for the key message and the level is not a tutorial,
			// the key effect flies to the counter first and the summary follows when it arrives;
			// otherwise the summary opens directly.
			if (isLevelWithBonus && applicationModel.IsKeyWinMessageToShow() && !IsTutorial()) {			
				FreezeLevel (true);
				undoManager.Lock ();
				GamePanelSetVisible (false);
				CreateKeyCounterEffect ();
			} else {
				ShowFinalSummary ();
			}
			finalWinUserNeedNotify = false;
		}

		//show and hide stage- level name text if animation is not running
		stageTextTime += Time.deltaTime;
		// With stageTextShowingHidingTime 0.5 and stageTextShowTime 2, the text fades in from 0 to
		// 0.5 seconds, stays opaque until 2.5, fades out until 3 (alpha 0.5 at 2.75), and is then
		// deactivated.
		if (stageTextTime < stageTextShowingHidingTime) {
			stageText.gameObject.SetActive (true);
			float alpha = stageTextTime / stageTextShowingHidingTime;
			stageText.color = new Color (1, 1, 1, alpha);
		} else if (stageTextTime < (stageTextShowingHidingTime + stageTextShowTime)) {
			stageText.color = new Color (1, 1, 1, 1);
		} else if (stageTextTime < ((stageTextShowingHidingTime * 2) + stageTextShowTime)) { //zhasinanie v casovom intervale na zhasinanie
			float alpha = 1 - ((stageTextTime - stageTextShowingHidingTime - stageTextShowTime) / stageTextShowingHidingTime);
			stageText.color = new Color (1, 1, 1, alpha);
		} else {
			stageText.gameObject.SetActive (false);
		}
		if (toNextSegment && !IsAnyPanelVisible()) {
			// Unlocks the segment after the current one and continues as after a finished level;
			// the new-segment animation is triggered later in this same Update.
			applicationModel.UnlockSegment (applicationModel.GetCurrentStage (), applicationModel.GetCurrentSegment () + 1);
			keyCounter.UpdateText ();
			NextLevel ();
			toNextSegment = false;
			toNewSegmentUnlockAnimation = true;
		}

		//if tutorial mode or shortcut ignore key striking
		if (toShowSummary && buildingState == BoardBuildingStates.BOARD_INVICIBLE) {
			// The second ShowFinalSummary call for hideBoardBeforeSummary, made once the board is
			// invisible.
			ShowFinalSummary ();
		}

		//hide keyCounter after time and animate counters counts
		if (keyCounterEffectTimeToLive > 0) {
			// When the effect's travel time runs out, the key is counted and the summary follows.
			keyCounterEffectTimeToLive -= Time.deltaTime;
			if (keyCounterEffectTimeToLive <= 0) {
				OnKeyCounterEffectHit ();
				keyCounterEffectTimeToLive = 0;
			}
		}

		//start level
		if (toStartLevel && buildingState == BoardBuildingStates.BOARD_PLAYING) {
			// Tutorial levels are unfrozen here, and their script starts once the board is
			// playing.
			if (IsTutorial ()) {
				UnfreezeLevel ();//for tutorial
				tutorial.StartTutorial (tutorialScript);
			}
			StartStoryText ();
			toStartLevel = false;
		}

		//next level if possible
		if (toNextLevelPhase1 && !IsAnyPanelVisible()) {
			// Hiding starts once no panel is active, and phase 2 takes over.
			applicationModel.PlaySound (startHidingSound);
			buildingState = BoardBuildingStates.BOARD_HIDING_PHASE1;
			toNextLevelPhase1 = false;
			toNextLevelPhase2 = true;
		}
		if (toNextLevelPhase2 && !IsAnyPanelVisible() && buildingState == BoardBuildingStates.BOARD_INVICIBLE) {
			// The old level is destroyed and the already advanced level is loaded. The showing
			// animation is set only after loading, because LoadLevel does not touch buildingState.
			toNextLevelPhase2 = false;
			DestroyLevel ();
			LoadLevel ();
			if (!applicationModel.IsCurrentStageTutorial()) {
				UnfreezeLevel (true);//for tutorial
			}
			buildingState = BoardBuildingStates.BOARD_SHOWING_PHASE1;
		}

		//level hiding
		if (toDestroyLevel && buildingState == BoardBuildingStates.BOARD_INVICIBLE) {
			// Carries out a destroy requested by StartDestroyingLevel.
			toDestroyLevel = false;
			DestroyLevel ();
		}

		//new area icon animation
		if (toNewSegmentUnlockAnimation) {
			// Set earlier in this Update by the segment unlock.
			newSegmentUnlockedAnimation.SetTrigger ("show");
			toNewSegmentUnlockAnimation = false;
		}
	}

	void LateUpdate(){
		//do building animation
		if (buildingState==BoardBuildingStates.BOARD_SHOWING_PHASE1) {
			// In showing phase 1, floor fields, blockers, gates and the toolbar grow over
			// buildingPhaseTime while other pieces stay at 0; with buildingPhaseTime 0.5, 0.3
			// seconds in gives progress 0.6. Phase 2 then grows the remaining pieces and the
			// toolbar's detonators, so a full show takes twice buildingPhaseTime.
			timeOfBuildingState += Time.deltaTime;
			if (timeOfBuildingState >= buildingPhaseTime) {
				//board ready to show			
				ScaleBoard (1, false);
				toolbar.ScaleToolbar (1);
				ScaleBoard (0, true);
				toolbar.ScaleToolbarDetonators (0);
				buildingState = BoardBuildingStates.BOARD_SHOWING_PHASE2;
				timeOfBuildingState = 0;
			} else {
				//board in scaling process
				ScaleBoard (timeOfBuildingState / buildingPhaseTime, false);
				toolbar.ScaleToolbar (timeOfBuildingState / buildingPhaseTime);
				ScaleBoard (0, true);
				toolbar.ScaleToolbarDetonators (0);
			}
		} else if (buildingState==BoardBuildingStates.BOARD_SHOWING_PHASE2) {
			timeOfBuildingState += Time.deltaTime;
			if (timeOfBuildingState >= buildingPhaseTime) {
				//board ready to play
				ShowAllGameElements ();
				buildingState = BoardBuildingStates.BOARD_PLAYING;
				timeOfBuildingState = 0;
				// Play is possible from here, and the game panel becomes usable and visible.
				GamePanelSetInteractive (true);
				GamePanelSetVisible (true);
			} else {
				//board in scaling process
				ScaleBoard (1, false);
				toolbar.ScaleToolbar (1);
				ScaleBoard (timeOfBuildingState / buildingPhaseTime, true);
				toolbar.ScaleToolbarDetonators (timeOfBuildingState / buildingPhaseTime);
			}
		}

		//do hiding animation
		if (buildingState == BoardBuildingStates.BOARD_HIDING_PHASE1) {
			// Hiding runs the showing order backwards: first the pieces on the floor and the
			// toolbar's detonators shrink, then the floor group and the toolbar.
			timeOfBuildingState += Time.deltaTime;
			if (timeOfBuildingState >= buildingPhaseTime) {
				//board ready to destroy
				ScaleBoard (1, false);
				toolbar.ScaleToolbar (1);
				ScaleBoard (0, true);
				toolbar.ScaleToolbarDetonators (0);
				buildingState = BoardBuildingStates.BOARD_HIDING_PHASE2;
				timeOfBuildingState = 0;
			} else {
				//board in scaling process
				ScaleBoard (1, false);
				toolbar.ScaleToolbar (1);
				ScaleBoard (1 - (timeOfBuildingState / buildingPhaseTime), true);
				toolbar.ScaleToolbarDetonators (1 - (timeOfBuildingState / buildingPhaseTime));
			}
		} else if (buildingState == BoardBuildingStates.BOARD_HIDING_PHASE2) {
			timeOfBuildingState += Time.deltaTime;
			if (timeOfBuildingState >= buildingPhaseTime) {
				//board hidden
				HideAllGameElements ();
				buildingState = BoardBuildingStates.BOARD_INVICIBLE;
				timeOfBuildingState = 0;
			} else {
				//board in scaling process, mines and star are hidden first
				ScaleBoard (1 - (timeOfBuildingState / buildingPhaseTime), false);
				toolbar.ScaleToolbar (1 - (timeOfBuildingState / buildingPhaseTime));
				ScaleBoard (0, true);
				toolbar.ScaleToolbarDetonators (0);
			}
		} else if (buildingState == BoardBuildingStates.BOARD_INVICIBLE) {
			//hide icons
			if (this.board!=null) {
				// While the state is invisible, a loaded board is forced to scale 0 every frame.
				HideAllGameElements ();
			}
		}
	}

	/// <summary>
	/// The order matters, because the default value is the first member, BOARD_SHOWING_PHASE1.
	/// </summary>
	private enum BoardBuildingStates {
		BOARD_SHOWING_PHASE1, BOARD_SHOWING_PHASE2, BOARD_PLAYING,
		BOARD_HIDING_PHASE1, BOARD_HIDING_PHASE2, BOARD_INVICIBLE
	};
}
