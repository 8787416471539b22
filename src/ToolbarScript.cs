/*
 * Keeps eight stacks of detonator pieces, one per DetonatorType index, and the slot, counter and
 * key icon that go with each type present at the start. Init builds these for every type with a
 * nonzero starting count and places them side by side along the toolbar axis without gaps; it must
 * run before any other method that reads the per-type arrays. Drag callbacks from the pieces
 * (start move, back on position, enter, leave) keep the counter, the slot's empty look, the key
 * icon grayout and the visible top piece in step with each stack. AddDetonator and
 * DraggedToEmptyField move pieces between the board and the toolbar and record each move with the
 * undo manager. Keys Q, W, E, R, A, S, D and F toggle blinking on the top piece of each slot, and
 * clicking the toolbar brings the blinking board piece back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class ToolbarScript : MonoBehaviour, BoardPieceHolder 
{
		public bool isCloseToEdge;
		public bool isVerticalOnPC;

		public bool useBackground;
		public float minimumWidth;
		public float minimumHeight;
		public float minimumElementsOffset;

		/// <summary>
		/// Set from minimumElementsOffset in SetDimensions; it is the gap before, between and after
		/// slots.
		/// </summary>
		private float elementsOffset;
		private float width;
		private float height;
		/// <summary>
		/// Chosen once in Awake: always true on small-screen devices, otherwise isVerticalOnPC.
		/// </summary>
		private bool isVertical;

		public Game game;

		private Board board;
		public Tutorial tutorial;
		private UndoManager undoManager;

		public SpriteRenderer background;
		public SpriteRenderer backgroundTop;
		public SpriteRenderer backgroundBottom;
		public float backgroundSideMargin;
		/// <summary>
		/// Transform.Rotate is relative, so this flag stops the -90 degree turn from adding up when
		/// Init runs again for a later level.
		/// </summary>
		private bool backgroundOnceRotated;

		public AudioClip addDetonatorSound;

		public GameObject slotPrefab;
		public GameObject detonatorPrefab;
		public GameObject detonatorCounterPrefab;
		private GameObject uiPanel;

		public GameObject keyInfoPrefab;

		/// <summary>
		/// A counter sits at the slot centre plus X and minus Y.
		/// </summary>
		public float counterOffsetX = 32.0f;
		public float counterOffsetY = 32.0f;

		/// <summary>
		/// Key icons use pos.y minus this value, so the default of -32 puts them 32 units above the
		/// slot centre.
		/// </summary>
		public float keyInfoOffsetX = 32.0f;
		public float keyInfoOffsetY = -32.0f;

		/// <summary>
		/// Fractions of camera size used by CorrectColliderDimenstions; Start lowers the width
		/// fraction to 0.6 in portrait.
		/// </summary>
		public float maxToolbarWidthOfCameraWidth = 0.8f;
		public float maxToolbarHeightOfCameraWidth = 0.8f;

		private KeyIconScript[] keyIcons;
		private bool freezed;
		private DetonatorCounterScript[] detonatorCounters;
		private ToolbarSlot[] slotScripts;
		private Vector3[] slotPositions;
		/// <summary>
		/// Each list is a stack whose last element is the top piece: it is the toolbar-active one
		/// and the only one in NORMAL state, while those below are INVICIBLE.
		/// </summary>
		private List<DetonatorScript>[] detonators; 
		/// <summary>
		/// Replaced by the caller's array in Init, so GetVisualIndex always reflects the counts
		/// given to the latest Init.
		/// </summary>
		private int[] detonatorsCountAtStart = new int[8];
		/// <summary>
		/// Random vectors in [0, 1) per type and for the whole toolbar that vary the
		/// building-effect curve; types absent at start keep zero vectors.
		/// </summary>
		private Vector3[] detonatorRandoms;
		private Vector3[] counterRandoms;
		private Vector3 toolbarRandom;

		private ApplicationModel applicationModel;

		public void Awake()
		{
			// Assumes an ApplicationModel exists in the scene; it is also handed to every piece
			// and used for sounds.
			applicationModel = GameObject.FindObjectOfType<ApplicationModel>();
			if (applicationModel.IsSmallScreenDevice())
				isVertical = true;
			else
				isVertical = isVerticalOnPC;
		}

		public void SetBoard(Board board)
		{
			this.board = board;
		}

		public void SetUndoManager(UndoManager undoManager)
		{
			this.undoManager = undoManager;
		}

		public Board GetBoard()
		{
			return board;
		}	

		public bool IsVertical()
		{
			return isVertical;
		}

		public bool IsFreezed()
		{
			return freezed;
		}

		public bool IsBuildingEffectComplete()
		{
			return board.IsBuildingEffectComplete();
		}

		public bool IsTutorial()
		{
			return board.IsTutorial();
		}

		/// <summary>
		/// Counts the types up to and including index that had pieces at start, minus one, giving
		/// the position among shown slots. With start counts {2, 0, 3, ...}, index 2 gives 2 - 1 =
		/// 1. An index whose own count is zero returns the position of the previous shown type, or
		/// -1 if there is none.
		/// </summary>
		int GetVisualIndex(int index)
		{
			int sum = 0;

			for (int i = 0; i <= index; i++)
			{
				if (detonatorsCountAtStart[i] > 0)
					sum++;
			}

			return sum - 1;
		}

		public BoardPieceHolderType GetBoardPieceHolderType()
		{
			return BoardPieceHolderType.TOOLBAR;
		}

		/// <summary>
		/// All four arrays are set to null afterwards, so every method that loops over them throws
		/// until Init runs again.
		/// </summary>
		public void DestroyAllContent()
		{
			for (int i = 0; i < detonators.Length; i++)
			{
				for (int j = 0; j < detonators[i].Count; j++)
				{
					if (detonators[i][j])
						Destroy(detonators[i][j].gameObject);
				}
			}
			detonators = null;

			for (int i = 0; i < detonatorCounters.Length; i++)
			{
				if (detonatorCounters[i])
					Destroy(detonatorCounters[i].gameObject);
			}
			detonatorCounters = null;	

			for (int i = 0; i < keyIcons.Length; i++)
			{
				if (keyIcons[i])
					Destroy(keyIcons[i].gameObject);
			}
			keyIcons = null;

			for (int i = 0; i < slotScripts.Length; i++)
			{
				if (slotScripts[i])
					Destroy(slotScripts[i].gameObject);
			}
			slotScripts = null;

			freezed = false;
		}

		/// <summary>
		/// Cancelling the drag first means no piece is left held in mid-drag while frozen.
		/// </summary>
		public void Freeze(bool silentMode = false)
		{
			for (int i = 0; i < detonators.Length; i++)
			{
				for (int j = 0; j < detonators[i].Count; j++)
				{
					detonators[i][j].CancelDragging();
					detonators[i][j].Freeze(silentMode);
				}
			}

			freezed = true;
		}

		public void Unfreeze(bool silentMode = false)
		{
			for (int i = 0; i < detonators.Length; i++)
			{
				for (int j = 0; j < detonators[i].Count; j++)
				{
					detonators[i][j].CancelDragging();
					detonators[i][j].UnFreeze(silentMode);
				}
			}

			freezed = false;
		}

		/// <summary>
		/// Runs the shared building-effect curve on the whole toolbar. The random vector is moved
		/// to [-0.5, 0.5) to jitter the time exponent and the A and B parameters. At size 1, e is 1
		/// and the factor (1 - e) is 0, so the scale ends at exactly 1 whatever the parameters.
		/// </summary>
		public void ScaleToolbar(float size)
		{
			Vector3 random = toolbarRandom;
			random += new Vector3(-0.500f, -0.500f, -0.500f);
			float e = Mathf.Pow(size, 1f + random.x * board.buildingParamTimeRange);
			float a = board.buildingParamA + random.y * board.buildingParamARange;	
			float b = board.buildingParamB + random.z * board.buildingParamBRange;
			float newSize = board.buildingEffectAmplitude * Mathf.Sin(Mathf.Pow(e, a) * Mathf.PI * b) * (1f - e) + e;

			transform.localScale = new Vector3(newSize, newSize, 1);
		}

		/// <summary>
		/// Uses the same curve as ScaleToolbar, with counterRandoms for each counter and
		/// detonatorRandoms for every piece and the key icon of that type, so all pieces in one
		/// stack share a scale. Types without a counter were never built in Init and are skipped.
		/// </summary>
		public void ScaleToolbarDetonators(float size)
		{
			for (int i = 0; i < detonators.Length; i++)
			{
				DetonatorCounterScript counter = detonatorCounters[i];

				if (counter == null)
					continue;

				Vector3 random = counterRandoms[i];
				random += new Vector3(-0.5f, -0.5f, -0.5f);
				float e = Mathf.Pow(size, 1f + random.x * board.buildingParamTimeRange);
				float a = board.buildingParamA + random.y * board.buildingParamARange;	
				float b = board.buildingParamB + random.z * board.buildingParamBRange;
				float newSize = board.buildingEffectAmplitude * Mathf.Sin(Mathf.Pow(e, a) * Mathf.PI * b) * (1f - e) + e;

				counter.transform.localScale = new Vector3(newSize, newSize, 1);

				for (int j = 0; j < detonators[i].Count; j++)
				{
					BoardPiece detonator = detonators[i][j];

					if (detonator == null)
						continue;

					// Recomputed for every piece from the same random vector, so each piece in the
					// stack gets the same result.
					random = detonatorRandoms[i];
					random += new Vector3(-0.5f, -0.5f, -0.5f);
					e = Mathf.Pow(size, 1f + random.x * board.buildingParamTimeRange);
					a = board.buildingParamA + random.y * board.buildingParamARange;	
					b = board.buildingParamB + random.z * board.buildingParamBRange;
					newSize = board.buildingEffectAmplitude * Mathf.Sin(Mathf.Pow(e, a) * Mathf.PI * b) * (1f - e) + e;

					detonator.transform.localScale = new Vector3(newSize, newSize, 1);
					keyIcons[i].transform.localScale = new Vector3(newSize, newSize, 1);
				}
			}
		}

		public void ResetPieces()
		{
			for (int i = 0; i < detonators.Length; i++)
			{
				for (int j = 0; j < detonators[i].Count; j++)
				{
					detonators[i][j].Reset();
				}
			}
		}

		public void TurnOffCounters()
		{
			foreach (DetonatorCounterScript counter in detonatorCounters)
			{
				if (counter)
					counter.SetVisible(false);
			}
		}

		public void TurnOnCounters()
		{
			foreach (DetonatorCounterScript counter in detonatorCounters)
			{
				if (counter)
					counter.SetVisible(true);
			}
		}

		public void TurnOffKeyIcons()
		{
			foreach (KeyIconScript keyIcon in keyIcons)
			{
				if (keyIcon)
					keyIcon.SetVisible(false);
			}
		}

		public void TurnOnKeyIcons()
		{
			foreach (KeyIconScript keyIcon in keyIcons)
			{
				if (keyIcon)
					keyIcon.SetVisible(true);
			}
		}

		public Vector3 GetKeyIconPosition(DetonatorType n)
		{
			return keyIcons[(int)n].transform.position;
		}

		public void KeyInfoSetGrayoutEnable(DetonatorType n, bool grayout)
		{
			keyIcons[(int)n].SetGrayoutEnable(grayout);
		}

		/// <summary>
		/// Returns the centre of the first slot and the step between slot centres. Example:
		/// horizontal, transform x = 0, width 500, elementsOffset 10, cellWidth 80 give baseX =
		/// -250 + 10 + 40 = -200 and a step of 90.
		/// </summary>
		void GetBaseXYAndOffset(out float baseX, out float baseY, out float offset)
		{
				if (isVertical)
				{
						offset = elementsOffset + board.cellWidth;
						baseX = transform.position.x;
						baseY = transform.position.y - height / 2 + elementsOffset + board.cellWidth / 2;
				}
				else
				{
						offset = elementsOffset + board.cellWidth;
						baseX = transform.position.x - width / 2 + elementsOffset + board.cellWidth / 2;
						baseY = transform.position.y;
				}
		}

		/// <summary>
		/// Size along the axis is n cells plus n + 1 gaps; with 3 types, cellHeight 80 and offset
		/// 10 a vertical toolbar is 3 * 80 + 4 * 10 = 280 high. The Vector2 given to the collider
		/// converts to a Vector3 with zero depth.
		/// </summary>
		public void SetDimensions(int[] detonatorsCount, float cellWidth, float cellHeight)
		{
				int n = GetDetonatorsTypeCount(detonatorsCount);

				elementsOffset = minimumElementsOffset;

				if (isVertical)
				{
						width = minimumWidth;
						height = n * cellHeight + (n + 1) * elementsOffset;
				}
				else
				{
						width = n * cellWidth  + (n + 1) * elementsOffset;
						height = minimumHeight; 
				}

				BoxCollider collider = GetComponent<BoxCollider>();
				collider.size = new Vector2(width, height);
		}

		/// <summary>
		/// Replaces only the length along the toolbar axis with a fraction of the camera size and
		/// keeps the current depth.
		/// </summary>
		public void CorrectColliderDimenstions(float cameraWidth, float cameraHeight)
		{
			BoxCollider collider = GetComponent<BoxCollider>();

			if (isVertical)
			{
				collider.size = new Vector3(minimumWidth, cameraHeight * maxToolbarHeightOfCameraWidth, collider.size.z);
			}
			else
			{
				collider.size = new Vector3(cameraWidth * maxToolbarWidthOfCameraWidth, minimumHeight, collider.size.z);
			}
		}

		public void Start()
		{

			// Portrait means the camera is taller than it is wide in pixels.
			bool isLandscape = Camera.main.pixelWidth >= Camera.main.pixelHeight;

			if (!isLandscape)
				maxToolbarWidthOfCameraWidth = 0.6f;

		}

		public float GetWidth()
		{
			return width;
		}

		public float GetHeight()
		{
			return height;
		}

		/// <summary>
		/// gridLogic becomes the board used by every later call, and detonatorsCount must have at
		/// least eight entries, one per type index.
		/// </summary>
		public void Init(Board gridLogic, int[] detonatorsCount)
		{
			board = gridLogic;
			// A level loaded after another one finds the toolbar scaled to zero by the hiding
			// phase, which would put every slot and piece placed below at its centre.
			transform.localScale = Vector3.one;
			GameCanvas canvas = FindObjectOfType<GameCanvas>();
			Vector3 oldScreenCenter = new Vector3(Screen.width / 2, Screen.height / 2, 0);

			uiPanel = canvas.labelsPanel;
			System.Random r = new System.Random();

			// Every array has eight entries; entries for types with no pieces stay null apart from
			// the empty stack lists, which is why several methods test for null.
			detonators = new List<DetonatorScript>[8];
			slotScripts = new ToolbarSlot[8];
			slotPositions = new Vector3[8];
			// The caller's array is stored itself, not copied.
			detonatorsCountAtStart = detonatorsCount;
			detonatorRandoms = new Vector3[8];
			counterRandoms = new Vector3[8];
			toolbarRandom = new Vector3((float)r.NextDouble(), (float)r.NextDouble(), (float)r.NextDouble());

			detonatorCounters = new DetonatorCounterScript[8];
			keyIcons = new KeyIconScript[8];

			for (int i = 0; i < 8; i++)
			{
				detonators[i] = new List<DetonatorScript>();

				// Types with zero count get no slot, counter or key icon.
				if (detonatorsCount[i] > 0)
				{
	                    float baseX;
                        float baseY;
                        float offset;
                        Vector3 pos;

                        GetBaseXYAndOffset(out baseX, out baseY, out offset);

                        if (isVertical)
                        {
                                // Slots use z = 1 here, while pieces snapped later by AddDetonator
                                // and CorrectDetonator get z = -1.
                                pos = new Vector3(baseX, baseY + offset * GetVisualIndex(i), 1);
                        }
                        else
                        {
                                pos = new Vector3(baseX + offset * GetVisualIndex(i), baseY, 1);
                        }

						// The slot prefab holds one ToolbarSlot per type; only the one whose type
						// matches i stays active and is stored.
						GameObject slot = Instantiate(slotPrefab, pos, Quaternion.identity, gameObject.transform);
						slotPositions[i] = pos;
				        ToolbarSlot[] slotCandidates = slot.GetComponentsInChildren<ToolbarSlot>();
				        for (int j = 0; j < slotCandidates.Length; j++)
				        {
					        ToolbarSlot slotCandidate = slotCandidates[j];
					        slotCandidate.SetParent(this);

					        if (slotCandidate.GetSlotType() == (DetonatorType)i)
					        {
						        slotCandidate.gameObject.SetActive(true);
								slotScripts[i] = slotCandidate;
					        }
					        else
					        {
						        slotCandidate.gameObject.SetActive(false);
					        }
				        }

	                    GameObject counter = Instantiate(detonatorCounterPrefab, new Vector3(pos.x + counterOffsetX, pos.y - counterOffsetY, 0), Quaternion.identity, gameObject.transform);
	                    detonatorCounters[i] = counter.GetComponent<DetonatorCounterScript>();
						detonatorCounters[i].SetValue(detonatorsCount[i]);

	          	        GameObject keyinfo = Instantiate(keyInfoPrefab, new Vector3(pos.x + keyInfoOffsetX, pos.y - keyInfoOffsetY, 0), Quaternion.identity, gameObject.transform);
						keyIcons[i] = keyinfo.GetComponent<KeyIconScript>();
						keyIcons[i].Init(i);

						// Tutorial levels start with key icons hidden; TurnOnKeyIcons can show
						// them later.
						if (board.IsTutorial())
							keyIcons[i].SetVisible(false);

						for (int n = 0; n < detonatorsCount[i]; n++)
						{
							// Every piece of a type is created at the same slot centre, so they
							// overlap and only the top one shows.
							GameObject detonator = Instantiate(detonatorPrefab, pos, Quaternion.identity, gameObject.transform);

							DetonatorScript detonatorScript = detonator.GetComponent<DetonatorScript>();
							detonatorScript.SetParent(this);
							detonatorScript.SetInBoardAtStart(false, -1, -1, Directions.Undefined);
							detonatorScript.SetApplicationModel(applicationModel);
							// Only the last piece created, the top of the stack, is
							// toolbar-active; the loop below puts the rest in INVICIBLE state.
							detonatorScript.SetToolbarActive(n == detonatorsCount[i] - 1);
							// The two arrow types start pointing up; all others start with no direction.
							if (i == (int)DetonatorType.ArrowDetonator || i == (int)DetonatorType.MirrorArrowDetonator)
								detonatorScript.SetDetonatorTypeAndDirection((DetonatorType)i, Directions.Up, true);
							else
								detonatorScript.SetDetonatorTypeAndDirection((DetonatorType)i, Directions.Undefined, true);


							detonators[i].Add(detonatorScript);
							if (n < detonatorsCount[i] - 1)
								detonatorScript.GoToState(DetonatorScript.AnimState.INVICIBLE);
						}
						detonatorRandoms[i] = new Vector3((float)r.NextDouble(), (float)r.NextDouble(), (float)r.NextDouble());
						counterRandoms[i] = new Vector3((float)r.NextDouble(), (float)r.NextDouble(), (float)r.NextDouble());			
				}
		}

		// FindFirstSlot returns 8 and FindLastSlot returns -1 when no type has pieces, so the
		// lastSlot test also covers an empty toolbar.
		int firstSlot = FindFirstSlot();
		int lastSlot = FindLastSlot();

		if (useBackground && lastSlot >= 0)
		{
				Vector3 firstSlotPos = slotPositions[firstSlot];
				Vector3 lastSlotPos = slotPositions[lastSlot];
				// All slots are sized from the first one.
				Vector3 firstSlotSize = slotScripts[firstSlot].GetSize();

				backgroundTop.gameObject.SetActive(true);
				backgroundBottom.gameObject.SetActive(true);
				background.gameObject.SetActive(true);
				// Read before resizing; since the caps are always written with the same
				// height-to-width ratio, repeated Init calls keep that ratio.
				Vector2 bgTopSize = backgroundTop.size;

				if (isVertical)
				{
					float allSlotsWidth = firstSlotSize.x + backgroundSideMargin * 2;
					// Spans from the first to the last slot centre plus one slot; the caps go
					// above the last slot and below the first, each with its height kept in
					// proportion to the width.
					float allSlotsHeight = Mathf.Abs(lastSlotPos.y - firstSlotPos.y) + firstSlotSize.y;


					background.size = new Vector2(allSlotsWidth, allSlotsHeight);
					backgroundTop.size = new Vector2(allSlotsWidth, allSlotsWidth * bgTopSize.y / bgTopSize.x);
					backgroundBottom.size = new Vector2(allSlotsWidth, allSlotsWidth * bgTopSize.y / bgTopSize.x);
					backgroundTop.transform.position = new Vector3(lastSlotPos.x, lastSlotPos.y + firstSlotSize.y / 2 + backgroundTop.size.y / 2, lastSlotPos.z);
					backgroundBottom.transform.position = new Vector3(firstSlotPos.x, firstSlotPos.y - firstSlotSize.y / 2 - backgroundTop.size.y / 2, firstSlotPos.z);

				}
				else
				{
					// The sprites are built in their vertical layout and turned -90 degrees below,
					// so width and height are swapped in each size.
					float allSlotsWidth = Mathf.Abs(lastSlotPos.x - firstSlotPos.x) + firstSlotSize.x;
					float allSlotsHeight = firstSlotSize.y + backgroundSideMargin * 2;


					background.size = new Vector2(allSlotsHeight, allSlotsWidth);
					backgroundTop.size = new Vector2(allSlotsHeight, allSlotsHeight * bgTopSize.y / bgTopSize.x);
					backgroundBottom.size = new Vector2(allSlotsHeight, allSlotsHeight * bgTopSize.y / bgTopSize.x);
					backgroundTop.transform.position = new Vector3(lastSlotPos.x + firstSlotSize.x / 2 + backgroundTop.size.y / 2, lastSlotPos.y, lastSlotPos.z);
					backgroundBottom.transform.position = new Vector3(firstSlotPos.x - firstSlotSize.x / 2 - backgroundTop.size.y / 2, firstSlotPos.y, firstSlotPos.z);

					if (!backgroundOnceRotated)
					{
						background.transform.Rotate(new Vector3(0, 0, -90));
						backgroundTop.transform.Rotate(new Vector3(0, 0, -90));
						backgroundBottom.transform.Rotate(new Vector3(0, 0, -90));
						backgroundOnceRotated = true;
					}
				}
		}
		else
		{
			backgroundTop.gameObject.SetActive(false);
			backgroundBottom.gameObject.SetActive(false);
			background.gameObject.SetActive(false);
		}
}


		/// <summary>
		/// Returns slotScripts.Length when no slot exists.
		/// </summary>
		int FindFirstSlot()
		{
			int i = 0;
			for (; i < slotScripts.Length; i++)
			{
				if (slotScripts[i] != null)
				{
					return i;
				}
			}

			return i;
		}

		/// <summary>
		/// Returns -1 when no slot exists.
		/// </summary>
		int FindLastSlot()
		{
			int i = slotScripts.Length - 1;
			for (; i >= 0; i--)
			{
				if (slotScripts[i] != null)
				{
					return i;
				}
			}

			return i;
		}

		/// <summary>
		/// Called while the dragged top piece is still in the stack, so the shown values are Count
		/// - 1. With 3 pieces the counter shows 2 and the piece at index 1 becomes visible; with 1
		/// piece the slot is marked empty and the key icon grayed.
		/// </summary>
		public void DetonatorStartMove(DetonatorType type)
		{
			detonatorCounters[(int)type].SetValue(detonators[(int)type].Count - 1);
			if (detonators[(int)type].Count >= 2)
				detonators[(int)type][detonators[(int)type].Count - 2].GoToState(DetonatorScript.AnimState.NORMAL);
			slotScripts[(int)type].SetEmpty(detonators[(int)type].Count - 1 == 0);
			keyIcons[(int)type].SetGrayout(detonators[(int)type].Count - 1 == 0);
			tutorial.StartDraggingFromToolbar(type);
		}

		/// <summary>
		/// Undoes DetonatorStartMove: the full count shows again and the piece under the top is
		/// hidden again; only a cancel is reported to the tutorial.
		/// </summary>
		public void DetonatorBackOnPosition(DetonatorType type, bool cancel)
		{
			detonatorCounters[(int)type].SetValue(detonators[(int)type].Count);
			if (detonators[(int)type].Count >= 2)
				detonators[(int)type][detonators[(int)type].Count - 2].GoToState(DetonatorScript.AnimState.INVICIBLE);
			slotScripts[(int)type].SetEmpty(false);
			keyIcons[(int)type].SetGrayout(false);
			if (cancel)
				tutorial.CancelDraggingFromToolbar(type);
		}

		/// <summary>
		/// Called from AddDetonator after the piece has been pushed, so Count already includes it.
		/// </summary>
		public void DetonatorEnterToolbar(DetonatorType type)
		{
			detonatorCounters[(int)type].SetValue(detonators[(int)type].Count);
			if (detonators[(int)type].Count >= 2)
				detonators[(int)type][detonators[(int)type].Count - 2].GoToState(DetonatorScript.AnimState.INVICIBLE);
			slotScripts[(int)type].SetEmpty(false);
			keyIcons[(int)type].SetGrayout(false);
		}

		/// <summary>
		/// Called after the piece has been removed from the stack, so Count is already reduced and
		/// index Count - 1 is the new top.
		/// </summary>
		public void DetonatorLeaveToolbar(DetonatorType type)
		{
			detonatorCounters[(int)type].SetValue(detonators[(int)type].Count);
			if (detonators[(int)type].Count >= 1)
				detonators[(int)type][detonators[(int)type].Count - 1].GoToState(DetonatorScript.AnimState.NORMAL);
			slotScripts[(int)type].SetEmpty(detonators[(int)type].Count == 0);
			keyIcons[(int)type].SetGrayout(detonators[(int)type].Count == 0);
		}

		public void DetonatorStartBlinking(DetonatorType type)
		{
			tutorial.DetonatorInToolbarStartBlinking(type);
		}

		public void DetonatorStopBlinking(DetonatorType type)
		{
			tutorial.DetonatorInToolbarStopBlinking(type);
		}

		/// <summary>
		/// A piece counts as selected while it is blinking; every piece in every stack is checked,
		/// not only the tops.
		/// </summary>
		public bool IsAnySelected(bool gridLogicTestToo)
		{
				for (int i = 0; i < detonators.Length; i++)
				{
						for (int j = 0; j < detonators[i].Count; j++)
						{
								if (detonators[i][j].IsBlinking())
										return true;
						}

				}

				if (gridLogicTestToo)
				{
						return board.IsAnySelected(false);
				}

				return false;
		}

		/// <summary>
		/// Besides blinking, any rotators on toolbar pieces are cleared.
		/// </summary>
		public void ClearSelection(bool gridLogicToo)
		{
				for (int i = 0; i < detonators.Length; i++)
				{
						for (int j = 0; j < detonators[i].Count; j++)
						{
								if (detonators[i][j].IsBlinking())
								{
										detonators[i][j].ClearBlinking(false);
								}

								if (detonators[i][j].HasRotators())
								{
										detonators[i][j].ClearRotators();
								}
						}

				}

				if (gridLogicToo)
				{
						board.ClearSelection(false); 
				}
		}

		public int GetDetonatorsCount(int slot)
		{
			return detonators[slot].Count;
		}

		public int GetDetonatorsCount()
		{
			int sum = 0;
			foreach (List<DetonatorScript> list in detonators)
			{
				sum += list.Count;
			}
			return sum;
		}

		public int GetDetonatorsTypeCount(int[] detonatorsCount)
		{
			int sum = 0;
			foreach (int elem in detonatorsCount)
			{
				if (elem > 0)
					sum++;
			}
			return sum;
		}

		public int GetDetonatorsTypeCount()
		{
			int sum = 0;
			foreach (List<DetonatorScript> list in detonators)
			{
				if (list.Count > 0)
					sum++;
			}
			return sum;
		}

		/// <summary>
		/// A type whose first piece is a rotate detonator counts as 4; two types with one of them
		/// rotating give 1 + 4 = 5.
		/// </summary>
		public int GetDetonatorsTypeCountAndRotatorsCountAs4()
		{
			int sum = 0;
			foreach (List<DetonatorScript> list in detonators)
			{
				if (list.Count > 0)
				{
					sum++;
					if (list[0].IsRotateDetonator())
						sum += 3;
				}
			}
			return sum;
		}

		public Vector3 GetSlotPosition(DetonatorType n)
		{
			return slotScripts[(int)n].transform.position;
		}

		public Vector3 GetSlotCounterPosition(DetonatorType n)
		{
			// Matches the offset Init used to place the counters.
			return slotScripts[(int)n].transform.position + new Vector3(counterOffsetX, -counterOffsetY, 0);
		}

		public DetonatorScript GetDetonator(int type, int number)
		{
			return detonators[type][number];
		}

		/// <summary>
		/// Pops the top piece and makes the next one toolbar-active; an empty stack returns null.
		/// Only the counter is updated here, and not in silent mode; slot emptiness and key grayout
		/// are left as they are.
		/// </summary>
		public DetonatorScript RetrieveDetonator(int slot, bool silentMode = false)
		{
			DetonatorScript newTopDetonator = null;

			int id = detonators[slot].Count - 1;
			if (id < 0)
				return null;
		
			DetonatorScript detonator = detonators[slot][id];

			if (id - 1 >= 0)
			{
				newTopDetonator = detonators[slot][id - 1];
			}

			detonators[slot].RemoveAt(id);
			detonator.SetToolbarActive(false);

			if (newTopDetonator)
			{
				newTopDetonator.SetToolbarActive(true);
			}

			if (!silentMode)
				detonatorCounters[slot].SetValue(detonators[slot].Count);

			return detonator;
		}

		/// <summary>
		/// Only top pieces are checked, and the first blinking one in type order is taken.
		/// </summary>
		public DetonatorScript RetrieveBlinkingDetonator(bool silentMode = false)
		{
		 	//note this: while iterating over detonators we can't call direcly retrieveDetonator so we have to first find slot and then call retrieveDetonator

			for (int i = 0; i < detonators.Length; i++)
			{
				if (detonators[i].Count > 0)
				{
					int id = detonators[i].Count - 1;
					DetonatorScript detonator = detonators[i][id];

					if (detonator && detonator.IsBlinking())
						return RetrieveDetonator(i, silentMode);
				}
			}
			return null;
		}

		//draggedDetonator is optional
		public bool AddDetonator(DetonatorScript draggedDetonator, bool addToUndo, bool silentMode = false)
		{
			// Hold the grid cell the piece came from, used for the undo record.
			int x;
			int y;

			// Without a dragged piece, the board's blinking piece is taken along with its grid
			// cell; with none there, nothing is added and false is returned.
			if (!draggedDetonator)
				draggedDetonator = board.RetrieveBlinkingDetonator(out x, out y); 
			else 
			{
				x = draggedDetonator.GetPosOnGridX();
				y = draggedDetonator.GetPosOnGridY();
			}

			if (!draggedDetonator)
				return false;

			int type = (int)draggedDetonator.GetDetonatorType();
			int count = detonators[type].Count;

		 	if (count > 0)
		 	{
				// The current top stops being toolbar-active because the added piece becomes the
				// new top.
				detonators[type][count - 1].SetToolbarActive(false);
			}

			if (addToUndo)
			{
				BoardMove move = new BoardMove();
				move.moveType = BoardMove.BoardMoveType.MOVE_BOARD_TO_TOOLBAR;
				move.fromDirection = draggedDetonator.GetDetonatorDirection();
				move.fromX = x;
				move.fromY = y;
				move.toSlot = draggedDetonator.GetDetonatorType();
				undoManager.AddMove(move);
			}


			// The undo button is enabled even when no move is recorded.
			board.SetEnableUndoButton(true);
			detonators[type].Add(draggedDetonator);
			draggedDetonator.SetPosOnGrid(-1, -1);
			draggedDetonator.SetParent(this);
			draggedDetonator.SetToolbarActive(true);
	
			// Silent mode skips the sound, direction reset, clearing, repositioning and all slot,
			// counter and key icon updates.
			if (!silentMode)
			{
				applicationModel.PlaySound(addDetonatorSound);


                // Arrow types are turned back to Up, the same start direction Init gives them.
                if (draggedDetonator.GetDetonatorType() == DetonatorType.ArrowDetonator || draggedDetonator.GetDetonatorType() == DetonatorType.MirrorArrowDetonator)
                        draggedDetonator.SetDirection(Directions.Up);

                draggedDetonator.ClearBlinking(false);
                draggedDetonator.ClearAnimation(false);


                float baseX;
                float baseY;
                float offset;
                Vector3 pos;

                GetBaseXYAndOffset(out baseX, out baseY, out offset);

				if (isVertical)
				{
					pos = new Vector3(baseX, baseY + offset * GetVisualIndex(type), -1);
				}
				else
				{
					pos = new Vector3(baseX + offset * GetVisualIndex(type), baseY, -1);
				}

		        // The piece is placed on its type's slot centre, on top of the pieces already
		        // there.
		        draggedDetonator.transform.position = pos;
		        DetonatorEnterToolbar((DetonatorType)type);
			}

            return true;
		}

	    /// <summary>
	    /// Snaps one stacked piece back to its slot centre, resets arrow types to Up, and shows it
	    /// only if it is the top of the stack.
	    /// </summary>
	    void CorrectDetonator(int type, int i)
	    {
		    float baseX;
		    float baseY;
		    float offset;
		    Vector3 pos;

		    GetBaseXYAndOffset(out baseX, out baseY, out offset);
			if (isVertical)
			{
					pos = new Vector3(baseX, baseY + offset * GetVisualIndex(type), -1);
			}
			else
			{
					pos = new Vector3(baseX + offset * GetVisualIndex(type), baseY, -1);
			}

		    detonators[type][i].transform.position = pos;

            if (detonators[type][i].GetDetonatorType() == DetonatorType.ArrowDetonator || detonators[type][i].GetDetonatorType() == DetonatorType.MirrorArrowDetonator)
                detonators[type][i].SetDirection(Directions.Up);

		    if (i == detonators[type].Count - 1)
		        detonators[type][i].GoToState(DetonatorScript.AnimState.NORMAL);
		    else
		        detonators[type][i].GoToState(DetonatorScript.AnimState.INVICIBLE);
	    }

	    /// <summary>
	    /// Searches every stack for this piece; a piece not in the toolbar is left alone.
	    /// </summary>
	    public void CorrectDetonator(DetonatorScript detonator)
	    {
		    for (int type = 0; type < 8; type++)
		    {
			    for (int i = 0; i < detonators[type].Count; i++)
			    {
				    if (detonators[type][i] == detonator)
					    CorrectDetonator(type, i);
			    }
		    }
	    }

	    public void CorrectDetonators()
	    {
		    for (int type = 0; type < 8; type++)
		    {
			    for (int i = 0; i < detonators[type].Count; i++)
			    {
					CorrectDetonator(type, i);
			    }
		    }
	    }

		/// <summary>
		/// The tutorial can veto the drop at either check, and then nothing changes at all.
		/// </summary>
		public void DraggedToEmptyField(DetonatorScript piece, BoardPiece emptyPiece)
		{
			if (!tutorial.DraggedFromToolbarToBoard(piece.detonatorType, emptyPiece.GetPosOnGridX(), emptyPiece.GetPosOnGridY()))
				return;

			if (!tutorial.DetonatorEnterOnBoardField(-1, -1, piece.detonatorType, piece.detonatorDirection, emptyPiece.GetPosOnGridX(), emptyPiece.GetPosOnGridY()))
				return;


			// Only a piece that is the top of some stack is removed and recorded for undo; the
			// board is told of the drop even when no stack matched.
			for (int i = 0; i < detonators.Length; i++)
			{
				int id = detonators[i].Count - 1;

				if (id >= 0 && detonators[i][id] == piece)
				{
					DetonatorScript newTopDetonator = null;

					if (id >= 1)
					{
						newTopDetonator = detonators[i][id - 1];
					}

					ClearSelection(true);
					// The removal must come before DetonatorLeaveToolbar, which reads the reduced
					// Count to pick the new top and the empty state.
					detonators[i].RemoveAt(id);
					DetonatorLeaveToolbar((DetonatorType)i);

					piece.SetToolbarActive(false);

					if (newTopDetonator)
					{
						newTopDetonator.SetToolbarActive(true);
					}

                    piece.StartRotators(true);

					BoardMove move = new BoardMove();
					move.moveType = BoardMove.BoardMoveType.MOVE_TOOLBAR_TO_BOARD;
					move.fromSlot = piece.GetDetonatorType();
					move.toX = emptyPiece.GetPosOnGridX();
					move.toY = emptyPiece.GetPosOnGridY();
					undoManager.AddMove(move);
					board.SetEnableUndoButton(true);
					break;
				}
			}

			board.DraggedToEmptyField(piece, emptyPiece);
	}

		public void UpdateLights()
		{
			board.UpdateLights(false, false);
		}

		/// <summary>
		/// Toggles blinking on the top piece of a slot. Frozen pieces and the global key-info flag
		/// block it. Starting a blink first clears every other selection, on the toolbar and on the
		/// board, so only one piece blinks.
		/// </summary>
		void StartOrStopBlinking(int slot)
		{
			if (detonators[slot].Count > 0)
			{
				int id = detonators[slot].Count - 1;
				if (detonators[slot][id].IsFreezed() || Control.detonatorsOnBoardKeyInfoDisabled)
						return;

				if (detonators[slot][id].IsBlinking())
				{
					detonators[slot][id].ClearBlinking(true);
				}
				else
				{
					ClearSelection(true);
					detonators[slot][id].StartBlinking();
				}
			}
		}

		/// <summary>
		/// Keys act on release; Q to R map to slots 0 to 3 and A to F to slots 4 to 7.
		/// </summary>
		public void Update()
		{
			if (Input.GetKeyUp(KeyCode.Q)) StartOrStopBlinking(0);
			if (Input.GetKeyUp(KeyCode.W)) StartOrStopBlinking(1);
			if (Input.GetKeyUp(KeyCode.E)) StartOrStopBlinking(2);
			if (Input.GetKeyUp(KeyCode.R)) StartOrStopBlinking(3);

			if (Input.GetKeyUp(KeyCode.A)) StartOrStopBlinking(4);
			if (Input.GetKeyUp(KeyCode.S)) StartOrStopBlinking(5);
			if (Input.GetKeyUp(KeyCode.D)) StartOrStopBlinking(6);
			if (Input.GetKeyUp(KeyCode.F)) StartOrStopBlinking(7);
		}

        /// <summary>
        /// Unity calls this on a click on the toolbar's collider; it brings the board's blinking
        /// piece back, records the move for undo and refreshes the board lights.
        /// </summary>
        public void OnMouseDown()
        { 
			if (!Control.allowToolbarClicking)
				return;

            AddDetonator(null, true);
            board.UpdateLights(false, false);
		}
}
