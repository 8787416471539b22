/*
 * Runs one detonator piece of a grid puzzle, which can sit either on the board grid or in the
 * toolbar (its `parent` holder). The piece keeps a type and, for arrow types, a direction.
 * `SetDetonatorTypeAndDirection` turns those into exactly one active visual child, which blinking,
 * lighting animation and hint fading all act on. `UpdateLight` and `UpdateLightField` spread light
 * from the piece over neighbouring cells through fixed offset tables, recursing into other
 * detonators they hit. Mouse handlers select, rotate, drag and drop the piece, calling back into
 * `Board` or `ToolbarScript`. The inherited `parent`, `posX`/`posY`, `freezed` and `lighten` are
 * shared with those holders.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Inherited members it relies on are `parent`, `posX`, `posY`, `freezed`, `lighten`,
/// `lightenAnimationDelayTimeLeft`, `applicationModel` and `isSmallScreenDevice`. Code that casts
/// `parent` assumes a TOOLBAR holder is a `ToolbarScript` and any other holder is a `Board`.
/// </summary>
public class DetonatorScript : BoardPiece
{
    //dimensions
    private static int[] CROSS_X = { -1, 1, 0, 0 };
    private static int[] CROSS_Y = { 0, 0, 1, -1 };
    /// <summary>
    /// The star covers the four diagonal neighbours. From (3,2) it reaches (2,1), (4,1), (2,3) and
    /// (4,3).
    /// </summary>
    private static int[] STAR_X = { -1, 1, -1, 1 };
    private static int[] STAR_Y = { -1, -1, 1, 1 };
    /// <summary>
    /// The circle is the full 3x3 block, including offset (0,0), so the detonator's own cell is
    /// also passed to `UpdateLightField`.
    /// </summary>
    private static int[] CIRCLE_X = { -1,  0,  1, -1, 0, 1, -1, 0, 1 };
    private static int[] CIRCLE_Y = { -1, -1, -1,  0, 0, 0,  1, 1, 1 };
    /// <summary>
    /// These arrays are not looped over. They are indexed by `(int)detonatorDirection` to get the
    /// single step of a ray, which `UpdateLight` adds again and again. Index 0 is a zero step.
    /// </summary>
    private static int[] ARROW_X = { 0, 0, 1, 0, -1 };
    private static int[] ARROW_Y = { 0, -1, 0, 1, 0 };

    /// <summary>
    /// Selects the light pattern, the visual child and the index into `effectSound`,
    /// `strikeEffectPC` and `strikeEffectMobile`.
    /// </summary>
    public DetonatorType detonatorType;
    /// <summary>
    /// Only the arrow types use this. The signature overload of `SetDetonatorTypeAndDirection` sets
    /// `Directions.Undefined` for the others.
    /// </summary>
    public Directions detonatorDirection;

    /// <summary>
    /// At most one of these children is active at a time, the one held in `currentActiveObject`.
    /// The choice depends on `movable`, on the type and, for both arrow types, on the direction.
    /// </summary>
    public GameObject 
        immovableCrossObject,
        immovableStarObject,
        immovableCircleObject,
        immovableArrowLeftObject,
        immovableArrowRightObject,
        immovableArrowUpObject,
        immovableArrowDownObject,
        immovableMirrorCrossObject,
        immovableMirrorStarObject,
        immovableMirrorCircleObject,
        immovableMirrorArrowLeftObject,
        immovableMirrorArrowRightObject,
        immovableMirrorArrowUpObject,
        immovableMirrorArrowDownObject,
        crossObject,
        starObject,
        circleObject,
        arrowLeftObject,
        arrowRightObject,
        arrowUpObject,
        arrowDownObject,
        mirrorCrossObject, 
        mirrorStarObject,
        mirrorCircleObject,
        mirrorArrowLeftObject,
        mirrorArrowRightObject,
        mirrorArrowUpObject,
        mirrorArrowDownObject;

    public AudioClip selectionSound;
    public AudioClip rotationSound;
    [Tooltip("Dla kazdego detonatorType efekt przypisany.\nCrossDetonator\nStarDetonator\nCircleDetonator\nArrowDetonator\nMirrorCrossDetonator\nMirrorStarDetonator\nMirrorCircleDetonator\nMirrorArrowDetonator")]
    public AudioClip[] effectSound;
    /// <summary>
    /// Instantiated as a child in `Start`. Its `KeyIconScript` is shown only while the piece blinks
    /// on the grid.
    /// </summary>
    public GameObject keyInfoPrefab;

    /// <summary>
    /// Set by `SetHint`. A hint piece ignores all mouse input, pulses its alpha in `LateUpdate`,
    /// and asks the board to destroy it once `hintTime` has passed.
    /// </summary>
    private bool isHint;
    private float hintCurrentTime;
    /// <summary>
    /// Assigned only in `Start`. `ClearBlinking` null-checks it because it may be called before
    /// `Start` has run.
    /// </summary>
    private KeyIconScript keyIcon;
    private CursorManager cursorManager;

    /// <summary>
    /// A private field that is not serialized, so it is null until the first call of
    /// `SetDetonatorTypeAndDirection`. `ClearBlinking`, `ClearAnimation`, `UpdateAnimationState`,
    /// `LateUpdate` and `SetColorOfCurrentObject` use it without a check, so the type must be set
    /// first.
    /// </summary>
    private GameObject currentActiveObject;
    /// <summary>
    /// The base scale for the blink pulse. `ClearBlinking` restores it, so it must hold the
    /// visual's resting scale.
    /// </summary>
    public Vector3 originalScale;

    /// <summary>
    /// There are two marker sets. `isSmallScreenDevice` picks the mobile set instead of the PC set
    /// in every marker method, and the set not picked is never touched.
    /// </summary>
    public DetonatorRotatorScript leftRotateMarkerOnPC;
    public DetonatorRotatorScript rightRotateMarkerOnPC;
    public DetonatorRotatorScript upRotateMarkerOnPC;
    public DetonatorRotatorScript downRotateMarkerOnPC;

    public DetonatorRotatorScript leftRotateMarkerOnMobile;
    public DetonatorRotatorScript rightRotateMarkerOnMobile;
    public DetonatorRotatorScript upRotateMarkerOnMobile;
    public DetonatorRotatorScript downRotateMarkerOnMobile;

    [Tooltip("Dla kazdego detonatorType efekt przypisany.\nCrossDetonator\nStarDetonator\nCircleDetonator\nArrowDetonator\nMirrorCrossDetonator\nMirrorStarDetonator\nMirrorCircleDetonator\nMirrorArrowDetonator")]
    public List<GameObject> strikeEffectPC;
    [Tooltip("Dla kazdego detonatorType efekt przypisany.\nCrossDetonator\nStarDetonator\nCircleDetonator\nArrowDetonator\nMirrorCrossDetonator\nMirrorStarDetonator\nMirrorCircleDetonator\nMirrorArrowDetonator")]
    public List<GameObject> strikeEffectMobile;
    /// <summary>
    /// A world-space distance. The pointer must move farther than this from the last recorded
    /// position before a press turns into a drag.
    /// </summary>
    public float touchDeadZone;
    /// <summary>
    /// The length in seconds of one blink pulse cycle. `blinkingScale` is the largest extra scale
    /// added on top of `originalScale`.
    /// </summary>
    public float blinkingTime;
    public float blinkingScale;
    public float showingOrDisappearingTime = 1;
    /// <summary>
    /// The local offset of the key info child from this piece, applied once in `Start`.
    /// </summary>
    public float keyInfoOffsetX = 32;
    public float keyInfoOffsetY = -32;
    /// <summary>
    /// A hint lives for `hintTime` seconds and fades in and out `hintBlinksCount` times in that
    /// span.
    /// </summary>
    public float hintTime = 3f;
    public int hintBlinksCount = 3;

    /// <summary>
    /// These three control the timed markers started by `StartRotators(true)`. The markers fade out
    /// over the last `rotatorsDisappearingTime` seconds of `displayRotatorsWhenPutOnBoardTime`.
    /// </summary>
    public bool displayRotatorsWhenPutOnBoard;
    public float displayRotatorsWhenPutOnBoardTime;
    public float rotatorsDisappearingTime;

    // States
    private bool movable = true;
    /// <summary>
    /// Set from outside through `SetToolbarActive`. A toolbar piece needs it to be selected,
    /// dragged or dropped onto the board.
    /// </summary>
    private bool isActiveInToolbar;

    /// <summary>
    /// The start placement is only stored here and read back through the getters. Nothing else in
    /// this class uses it.
    /// </summary>
    private bool inBoardAtStart;
    private int inBoardStartX;
    private int inBoardStartY;
    private Directions inBoardStartDirection;

    /// <summary>
    /// Records whether the Animator was last sent to its lit state. It is kept apart from the
    /// inherited `lighten` so that `UpdateAnimationState` fires a trigger only when the two
    /// disagree.
    /// </summary>
    private bool isLightenAnimation;
    /// <summary>
    /// A positive value is a running marker countdown, handled in `LateUpdate`. Zero means markers
    /// shown by `StartRotators` stay until `ClearRotators` hides them.
    /// </summary>
    private float displayRotatorsTimeLeft;

    /// <summary>
    /// Becomes true only after the dead zone has been passed in `OnMouseDrag`. `StopDragging` and
    /// `CancelDragging` do nothing while it is false.
    /// </summary>
    private bool isDragging;
    private bool isBlinking;
    private float blinkTime;
    private bool isArrowsDisplayed;
    /// <summary>
    /// Filled by a non-silent `Freeze`, so `UnFreeze` can bring back markers that were visible
    /// before.
    /// </summary>
    private bool isArrowsDisplayedBeforeFreeze;
    /// <summary>
    /// Kept in screen coordinates. Once a drag has started it is updated every step, so each move
    /// adds only the delta since the last frame.
    /// </summary>
    private Vector3 lastMousePosition;
    /// <summary>
    /// The world position when the press began. `StopDragging` snaps the piece back here before the
    /// holder places it again.
    /// </summary>
    private Vector3 startDragPosition;

    /// <summary>
    /// The two states used by `GoToState`.
    /// </summary>
    public enum AnimState
    {
        NORMAL, INVICIBLE
    };

    public override BoardPieceType GetBoardPieceType()
    {
        return BoardPieceType.Detonator;
    }

    public void SetToolbarActive(bool active)
    {
        isActiveInToolbar = active;
    }

    public override bool IsMovable()
    {
        return movable;
    }

    public bool IsBlinking()
    {
        return isBlinking;
    }

    /// <summary>
    /// True only while a timed countdown runs. Markers shown with a zero timer, as on selection, do
    /// not count.
    /// </summary>
    public bool HasRotators()
    {
        return displayRotatorsTimeLeft > 0;
    }

    /// <summary>
    /// Removing the Rigidbody and BoxCollider takes the hint out of mouse events and out of the
    /// raycasts in `OnMouseUp`. Unity defers `Destroy` to the end of the frame. It is then put on
    /// the same sorting layer that dragged pieces use.
    /// </summary>
    public void SetHint(bool isHint)
    {
        this.isHint = isHint;
        Destroy(GetComponent<Rigidbody>());
        Destroy(GetComponent<BoxCollider>());
        SetSortingLayer("DraggedElements");
    }

    public bool IsFreezed()
    {
        return freezed;
    }

    /// <summary>
    /// Silent mode only sets the flag. It leaves the markers and the remembered marker state as
    /// they are.
    /// </summary>
    public override void Freeze(bool silentMode = false)
    {
        freezed = true;
        if(!silentMode)
        {
            isArrowsDisplayedBeforeFreeze = isArrowsDisplayed;
            HideArrows();
        }
    }

    /// <summary>
    /// Markers come back only when they were visible at the last non-silent `Freeze`.
    /// </summary>
    public override void UnFreeze(bool silentMode = false)
    {
        freezed = false;
        if(!silentMode && isArrowsDisplayedBeforeFreeze)
        {
            ShowArrows();
        }
    }

    public Vector3 GetStartDragPosition()
    {
        return startDragPosition;
    }

    /// <summary>
    /// Shows the three markers that point away from the current direction. The marker for the
    /// current direction is not changed here. Facing Up, for example, the left, right and down
    /// markers are shown.
    /// </summary>
    private void ShowArrows()
    {
        isArrowsDisplayed = true;
        if(isSmallScreenDevice)
        {
            if(detonatorDirection != Directions.Left)
            {
                leftRotateMarkerOnMobile.Show();
            }
            if (detonatorDirection != Directions.Right)
            {
                rightRotateMarkerOnMobile.Show();
            }
            if (detonatorDirection != Directions.Up)
            {
                upRotateMarkerOnMobile.Show();
            }
            if (detonatorDirection != Directions.Down)
            {
                downRotateMarkerOnMobile.Show();
            }
        }
        else
        {
            if (detonatorDirection != Directions.Left)
            {
                leftRotateMarkerOnPC.Show();
            }
            if (detonatorDirection != Directions.Right)
            {
                rightRotateMarkerOnPC.Show();
            }
            if (detonatorDirection != Directions.Up)
            {
                upRotateMarkerOnPC.Show();
            }
            if (detonatorDirection != Directions.Down)
            {
                downRotateMarkerOnPC.Show();
            }
        }
    }

    /// <summary>
    /// Hides all four markers of the set that matches the screen size, whatever the direction.
    /// </summary>
    private void HideArrows()
    {
        isArrowsDisplayed = false;
        if (isSmallScreenDevice)
        {
            leftRotateMarkerOnMobile.Hide();
            rightRotateMarkerOnMobile.Hide();
            upRotateMarkerOnMobile.Hide();
            downRotateMarkerOnMobile.Hide();
        }
        else
        {
            leftRotateMarkerOnPC.Hide();
            rightRotateMarkerOnPC.Hide();
            upRotateMarkerOnPC.Hide();
            downRotateMarkerOnPC.Hide();
        }
    }

    /// <summary>
    /// On placement, the method returns without showing anything if the option is off or rotators
    /// are disabled. Locked rotators get a zero timer, so they stay shown without a countdown.
    /// Otherwise a countdown starts. On selection (false) the timer is always zero. The timer is
    /// set for every type, but markers are shown only for the two arrow types.
    /// </summary>
    public void StartRotators(bool afterPutOnBoard)
    {
        if(afterPutOnBoard)
        {
            if(!displayRotatorsWhenPutOnBoard)
            {
                return;
            }
            if(Control.detonatorsRotatorsDisabled)
            {
                return;
            }
            if (Control.detonatorsRotatorsLocked)
            {
                displayRotatorsTimeLeft = 0;
            }
            else
            {
                displayRotatorsTimeLeft = displayRotatorsWhenPutOnBoardTime;
            }
        }
        else
        {
            displayRotatorsTimeLeft = 0;
        }
        if (detonatorType == DetonatorType.ArrowDetonator ||
            detonatorType == DetonatorType.MirrorArrowDetonator)
        {
            ShowArrows();
        }
    }

    /// <summary>
    /// Setting `blinkTime` to zero restarts the pulse at its midpoint scale. On the grid the
    /// markers appear with no timer. The holder is told which type is selected, and the board is
    /// also told the position. The key icon appears only on the grid and only when key info is
    /// enabled.
    /// </summary>
    public void StartBlinking()
    {
        isBlinking = true;
        blinkTime = 0;
        applicationModel.PlaySound(selectionSound);

        if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.GRID)
        {
            StartRotators(false);
        }

        if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.TOOLBAR)
        {
            ((ToolbarScript)parent).DetonatorStartBlinking(detonatorType);
        }
        else
        {
            ((Board)parent).DetonatorStartBlinking(detonatorType, posX, posY);
        }

        if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.GRID && !Control.detonatorsOnBoardKeyInfoDisabled)
        {
            keyIcon.SetVisible(true);
        }
    }

    /// <summary>
    /// Full opacity is restored before hiding, so a marker that was faded by the countdown is
    /// opaque the next time it is shown.
    /// </summary>
    public void ClearRotators()
    {
        SetRotatorsVisibility(1f);
        if (detonatorType == DetonatorType.ArrowDetonator ||
            detonatorType == DetonatorType.MirrorArrowDetonator)
        {
            HideArrows();
        }
    }

    /// <summary>
    /// Does nothing for types other than arrows. For arrow types it sets the value on all four
    /// markers of the current set, including hidden ones.
    /// </summary>
    private void SetRotatorsVisibility(float visibility)
    {
        if (detonatorType == DetonatorType.ArrowDetonator ||
            detonatorType == DetonatorType.MirrorArrowDetonator)
        {
            if (isSmallScreenDevice)
            {
                leftRotateMarkerOnMobile.SetVisibility(visibility);
                rightRotateMarkerOnMobile.SetVisibility(visibility);
                upRotateMarkerOnMobile.SetVisibility(visibility);
                downRotateMarkerOnMobile.SetVisibility(visibility);
            }
            else
            {
                leftRotateMarkerOnPC.SetVisibility(visibility);
                rightRotateMarkerOnPC.SetVisibility(visibility);
                upRotateMarkerOnPC.SetVisibility(visibility);
                downRotateMarkerOnPC.SetVisibility(visibility);
            }
        }
    }

    /// <summary>
    /// The selection sound plays only if the piece really was blinking and the caller allows it, so
    /// clearing an idle piece is silent. Apart from that, everything else runs even when the piece
    /// was not blinking: the timer and scale are reset, the markers cleared, the holder told to
    /// stop, and the key icon hidden.
    /// </summary>
    public void ClearBlinking(bool canPlaySound)
    {
        if (isBlinking && canPlaySound)
        {
            applicationModel.PlaySound(selectionSound);
        }
        displayRotatorsTimeLeft = 0;
        // Needs `currentActiveObject`, so the type must have been set before any selection is
        // cleared.
        currentActiveObject.transform.localScale = originalScale;
        isBlinking = false;
        ClearRotators();
        if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.TOOLBAR)
        {
            ((ToolbarScript)parent).DetonatorStopBlinking(detonatorType);
        }
        else
        {
            ((Board)parent).DetonatorStopBlinking(detonatorType, posX, posY);
        }

        // The Unity object test covers a key icon that was never created because `Start` has not
        // run yet.
        if (keyIcon)
        {
            keyIcon.SetVisible(false);
        }
    }

    public DetonatorType GetDetonatorType()
    {
        return detonatorType;
    }

    public bool IsRotateDetonator()
    {
        return detonatorType == DetonatorType.ArrowDetonator || detonatorType == DetonatorType.MirrorArrowDetonator;
    }

    /// <summary>
    /// A mirror detonator stops a light ray in `UpdateLightField`, though it is lit itself.
    /// </summary>
    public bool IsMirrorType()
    {
        return detonatorType == DetonatorType.MirrorCrossDetonator ||
            detonatorType == DetonatorType.MirrorStarDetonator ||
            detonatorType == DetonatorType.MirrorCircleDetonator ||
            detonatorType == DetonatorType.MirrorArrowDetonator;
    }

    public Directions GetDetonatorDirection()
    {
        return detonatorDirection;
    }

    /// <summary>
    /// Acts only while the lit animation is active. The immediate trigger skips the transition.
    /// Clearing both `lighten` and `isLightenAnimation` keeps `UpdateAnimationState` from firing
    /// `goToLight` again until `lighten` is set anew.
    /// </summary>
    public void ClearAnimation(bool immediate)
    {
        if (!isLightenAnimation)
        {
            return;
        }
        Animator animator = currentActiveObject.GetComponent<Animator>();
        if (immediate)
        {
            animator.SetTrigger("goToDarkImmediate");
        }
        else
        {
            animator.SetTrigger("goToDark");
        }
        lighten = false;
        isLightenAnimation = false;
    }

    /// <summary>
    /// The old visual is darkened at once before it is deactivated. If the piece was lit, the new
    /// visual is then jumped straight to its lit state, so turning an arrow does not replay the
    /// light transition.
    /// </summary>
    public void SetDetonatorTypeAndDirection(DetonatorType type, Directions direction, bool movable)
    {
        detonatorType = type;
        detonatorDirection = direction;
        this.movable = movable;
        if (currentActiveObject)
        {
            if(isLightenAnimation)
            {
                Animator animator = currentActiveObject.GetComponent<Animator>();
                animator.SetTrigger("goToDarkImmediate");
            }
            
            currentActiveObject.SetActive(false);
        }
        // There are two parallel sets of visuals, one for movable and one for immovable pieces.
        // Inside each, cross, star and circle use one object each, and arrow types pick one of
        // four by direction.
        if (movable)
        {
            if (type == DetonatorType.CrossDetonator)
            {
                currentActiveObject = crossObject;
            }
            else if (type == DetonatorType.StarDetonator)
            {
                currentActiveObject = starObject;
            }
            else if (type == DetonatorType.CircleDetonator)
            {
                currentActiveObject = circleObject;
            }

            // This starts a new chain instead of continuing the one above. For cross, star and
            // circle nothing here matches, so the assignment above stands. For example,
            // CrossDetonator gets `crossObject` from the first chain and is skipped by this one.
            if (type == DetonatorType.MirrorCrossDetonator)
            {
                currentActiveObject = mirrorCrossObject;
            }
            else if (type == DetonatorType.MirrorStarDetonator)
            {
                currentActiveObject = mirrorStarObject;
            }
            else if (type == DetonatorType.MirrorCircleDetonator)
            {
                currentActiveObject = mirrorCircleObject;
            }

            else if (type == DetonatorType.ArrowDetonator)
            {
                if (direction == Directions.Left)
                {
                    currentActiveObject = arrowLeftObject;
                }
                else if (direction == Directions.Right)
                {
                    currentActiveObject = arrowRightObject;
                }
                else if (direction == Directions.Up)
                {
                    currentActiveObject = arrowUpObject;
                }
                else if (direction == Directions.Down)
                {
                    currentActiveObject = arrowDownObject;
                }
            }
            else if (type == DetonatorType.MirrorArrowDetonator)
            {
                if (direction == Directions.Left)
                {
                    currentActiveObject = mirrorArrowLeftObject;
                }
                else if (direction == Directions.Right)
                {
                    currentActiveObject = mirrorArrowRightObject;
                }
                else if (direction == Directions.Up)
                {
                    currentActiveObject = mirrorArrowUpObject;
                }
                else if (direction == Directions.Down)
                {
                    currentActiveObject = mirrorArrowDownObject;
                }
            }
        }
        else
        {
            if (type == DetonatorType.CrossDetonator)
            {
                currentActiveObject = immovableCrossObject; 
            }
            else if (type == DetonatorType.StarDetonator)
            {
                currentActiveObject = immovableStarObject;
            }
            else if (type == DetonatorType.CircleDetonator)
            {
                currentActiveObject = immovableCircleObject;
            }

            if (type == DetonatorType.MirrorCrossDetonator)
            {
                currentActiveObject = immovableMirrorCrossObject;
            }
            else if (type == DetonatorType.MirrorStarDetonator)
            {
                currentActiveObject = immovableMirrorStarObject;
            }
            else if (type == DetonatorType.MirrorCircleDetonator)
            {
                currentActiveObject = immovableMirrorCircleObject;
            }

            else if (type == DetonatorType.ArrowDetonator)
            {
                if (direction == Directions.Left)
                {
                    currentActiveObject = immovableArrowLeftObject;
                }
                else if (direction == Directions.Right)
                {
                    currentActiveObject = immovableArrowRightObject;
                }
                else if (direction == Directions.Up)
                {
                    currentActiveObject = immovableArrowUpObject;
                }
                else if (direction == Directions.Down)
                {
                    currentActiveObject = immovableArrowDownObject;
                }
            }
            else if (type == DetonatorType.MirrorArrowDetonator)
            {
                if (direction == Directions.Left)
                {
                    currentActiveObject = immovableMirrorArrowLeftObject;
                }
                else if (direction == Directions.Right)
                {
                    currentActiveObject = immovableMirrorArrowRightObject;
                }
                else if (direction == Directions.Up)
                {
                    currentActiveObject = immovableMirrorArrowUpObject;
                }
                else if (direction == Directions.Down)
                {
                    currentActiveObject = immovableMirrorArrowDownObject;
                }
            }
        }
        // Must follow the assignment. For a first call whose combination matches no branch,
        // `currentActiveObject` is still null here.
        currentActiveObject.SetActive(true);

        // `isLightenAnimation` is left unchanged by this method, so the lit state carries over to
        // the new visual.
        if(isLightenAnimation)
        {
            Animator animator = currentActiveObject.GetComponent<Animator>();
            animator.SetTrigger("goToLightImmediate");
        }
    }

    public void SetInBoardAtStart(bool inBoard, int x, int y, Directions direction)
    {
        inBoardAtStart = inBoard;
        inBoardStartX = x;
        inBoardStartY = y;
        inBoardStartDirection = direction;
    }

    public bool IsInBoardAtStart()
    {
        return inBoardAtStart;
    }

    public int GetInBoardStartX()
    {
        return inBoardStartX;
    }

    public int GetInBoardStartY()
    {
        return inBoardStartY;
    }

    public Directions GetInBoardStartDirection()
    {
        return inBoardStartDirection;
    }

    /// <summary>
    /// Maps type and direction to the signature without the movable or immovable prefix. For
    /// example, ArrowDetonator facing Down gives DetonatorArrowDown. An arrow type with any other
    /// direction falls through to Undefined.
    /// </summary>
    public BoardPieceCharSignature GetCharSignatureForMovableDetonator()
    {
        if (detonatorType == DetonatorType.CrossDetonator)
        {
            return BoardPieceCharSignature.DetonatorCross;
        }
        if (detonatorType == DetonatorType.StarDetonator)
        {
            return BoardPieceCharSignature.DetonatorStar;
        }
        if (detonatorType == DetonatorType.CircleDetonator)
        {
            return BoardPieceCharSignature.DetonatorCircle;
        }
        if (detonatorType == DetonatorType.ArrowDetonator)
        {
            if (detonatorDirection == Directions.Left)
            {
                return BoardPieceCharSignature.DetonatorArrowLeft;
            }
            if (detonatorDirection == Directions.Right)
            {
                return BoardPieceCharSignature.DetonatorArrowRight;
            }
            if (detonatorDirection == Directions.Up)
            {
                return BoardPieceCharSignature.DetonatorArrowUp;
            }
            if (detonatorDirection == Directions.Down)
            {
                return BoardPieceCharSignature.DetonatorArrowDown;
            }
        }
        if (detonatorType == DetonatorType.MirrorCrossDetonator)
        {
            return BoardPieceCharSignature.DetonatorMirrorCross;
        }
        if (detonatorType == DetonatorType.MirrorStarDetonator)
        {
            return BoardPieceCharSignature.DetonatorMirrorStar;
        }
        if (detonatorType == DetonatorType.MirrorCircleDetonator)
        {
            return BoardPieceCharSignature.DetonatorMirrorCircle;
        }
        if (detonatorType == DetonatorType.MirrorArrowDetonator)
        {
            if (detonatorDirection == Directions.Left)
            {
                return BoardPieceCharSignature.DetonatorMirrorLeft;
            }
            if (detonatorDirection == Directions.Right)
            {
                return BoardPieceCharSignature.DetonatorMirrorRight;
            }
            if (detonatorDirection == Directions.Up)
            {
                return BoardPieceCharSignature.DetonatorMirrorUp;
            }
            if (detonatorDirection == Directions.Down)
            {
                return BoardPieceCharSignature.DetonatorMirrorDown;
            }
        }
        return BoardPieceCharSignature.Undefined;
    }

    /// <summary>
    /// The inverse of the type part of `GetCharSignatureForMovableDetonator`. All four arrow
    /// signatures and all four mirror-arrow signatures give the same type, and the direction is
    /// taken separately by `CharSignatureToDirectionForMovableDetonator`. Anything else gives
    /// DetonatorTypeUndefined.
    /// </summary>
    public static DetonatorType CharSignatureToDetonatorTypeForMovableDetonator(BoardPieceCharSignature charSignature)
    {
        if (charSignature == BoardPieceCharSignature.DetonatorCross)
        {
            return DetonatorType.CrossDetonator;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorStar)
        {
            return DetonatorType.StarDetonator;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorCircle)
        {
            return DetonatorType.CircleDetonator;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorArrowLeft)
        {
            return DetonatorType.ArrowDetonator;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorArrowRight)
        {
            return DetonatorType.ArrowDetonator;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorArrowUp)
        {
            return DetonatorType.ArrowDetonator;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorArrowDown)
        {
            return DetonatorType.ArrowDetonator;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorMirrorCross)
        {
            return DetonatorType.MirrorCrossDetonator;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorMirrorStar)
        {
            return DetonatorType.MirrorStarDetonator;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorMirrorCircle)
        {
            return DetonatorType.MirrorCircleDetonator;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorMirrorLeft)
        {
            return DetonatorType.MirrorArrowDetonator;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorMirrorRight)
        {
            return DetonatorType.MirrorArrowDetonator;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorMirrorUp)
        {
            return DetonatorType.MirrorArrowDetonator;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorMirrorDown)
        {
            return DetonatorType.MirrorArrowDetonator;
        }
        return DetonatorType.DetonatorTypeUndefined;
    }

    /// <summary>
    /// Only arrow and mirror-arrow signatures have a direction. Cross, star and circle signatures
    /// give Undefined, which matches the direction their pieces are set up with.
    /// </summary>
    public static Directions CharSignatureToDirectionForMovableDetonator(BoardPieceCharSignature charSignature)
    {
        if (charSignature == BoardPieceCharSignature.DetonatorArrowLeft)
        {
            return Directions.Left;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorArrowRight)
        {
            return Directions.Right;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorArrowUp)
        {
            return Directions.Up;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorArrowDown)
        {
            return Directions.Down;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorMirrorLeft)
        {
            return Directions.Left;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorMirrorRight)
        {
            return Directions.Right;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorMirrorUp)
        {
            return Directions.Up;
        }
        if (charSignature == BoardPieceCharSignature.DetonatorMirrorDown)
        {
            return Directions.Down;
        }
        return Directions.Undefined;
    }

    /// <summary>
    /// Signatures in the Movable block are shifted into the Immovable block, and `movable` is
    /// recorded. The shift assumes both blocks list the same kinds in the same order. For example,
    /// the value k places after MovableDetonatorMirrorUp becomes the value k places after
    /// ImmovableDetonatorMirrorUp. A signature that matches neither chain leaves the piece
    /// unchanged.
    /// </summary>
    public void SetDetonatorTypeAndDirection(BoardPieceCharSignature charSignature)
    {
        bool movable = false;
        // The range check uses the integer values, so every enum member declared between these two
        // bounds counts as movable.
        if((int)charSignature >= (int)BoardPieceCharSignature.MovableDetonatorMirrorUp && 
            (int)charSignature <= (int)BoardPieceCharSignature.MovableDetonatorCrossDown)
        {
            movable = true;
            charSignature = (BoardPieceCharSignature)
                ((int)charSignature - (int)BoardPieceCharSignature.MovableDetonatorMirrorUp + (int)BoardPieceCharSignature.ImmovableDetonatorMirrorUp);
        }
        if (charSignature == BoardPieceCharSignature.ImmovableDetonatorCross)
        {
            SetDetonatorTypeAndDirection(DetonatorType.CrossDetonator, Directions.Undefined, movable);
        }
        else if (charSignature == BoardPieceCharSignature.ImmovableDetonatorStar)
        {
            SetDetonatorTypeAndDirection(DetonatorType.StarDetonator, Directions.Undefined, movable);
        }
        else if (charSignature == BoardPieceCharSignature.ImmovableDetonatorCircle)
        {
            SetDetonatorTypeAndDirection(DetonatorType.CircleDetonator, Directions.Undefined, movable);
        }
        else if(charSignature == BoardPieceCharSignature.ImmovableDetonatorArrowLeft)
        {
            SetDetonatorTypeAndDirection(DetonatorType.ArrowDetonator, Directions.Left, movable);
        }
        else if(charSignature == BoardPieceCharSignature.ImmovableDetonatorArrowRight)
        {
            SetDetonatorTypeAndDirection(DetonatorType.ArrowDetonator, Directions.Right, movable);
        }
        else if(charSignature == BoardPieceCharSignature.ImmovableDetonatorArrowUp)
        {
            SetDetonatorTypeAndDirection(DetonatorType.ArrowDetonator, Directions.Up, movable);
        }
        else if(charSignature == BoardPieceCharSignature.ImmovableDetonatorArrowDown)
        {
            SetDetonatorTypeAndDirection(DetonatorType.ArrowDetonator, Directions.Down, movable);
        }
        
        // Again a separate chain. Each signature value is distinct, so at most one of the two
        // chains calls the three-argument overload.
        if (charSignature == BoardPieceCharSignature.ImmovableDetonatorMirrorCross)
        {
            SetDetonatorTypeAndDirection(DetonatorType.MirrorCrossDetonator, Directions.Undefined, movable);
        }
        else if (charSignature == BoardPieceCharSignature.ImmovableDetonatorMirrorStar)
        {
            SetDetonatorTypeAndDirection(DetonatorType.MirrorStarDetonator, Directions.Undefined, movable);
        }
        else if (charSignature == BoardPieceCharSignature.ImmovableDetonatorMirrorCircle)
        {
            SetDetonatorTypeAndDirection(DetonatorType.MirrorCircleDetonator, Directions.Undefined, movable);
        }
        else if (charSignature == BoardPieceCharSignature.ImmovableDetonatorMirrorLeft)
        {
            SetDetonatorTypeAndDirection(DetonatorType.MirrorArrowDetonator, Directions.Left, movable);
        }
        else if (charSignature == BoardPieceCharSignature.ImmovableDetonatorMirrorRight)
        {
            SetDetonatorTypeAndDirection(DetonatorType.MirrorArrowDetonator, Directions.Right, movable);
        }
        else if (charSignature == BoardPieceCharSignature.ImmovableDetonatorMirrorUp)
        {
            SetDetonatorTypeAndDirection(DetonatorType.MirrorArrowDetonator, Directions.Up, movable);
        }
        else if(charSignature == BoardPieceCharSignature.ImmovableDetonatorMirrorDown)
        {
            SetDetonatorTypeAndDirection(DetonatorType.MirrorArrowDetonator, Directions.Down, movable);
        }
    }

    /// <summary>
    /// Types other than arrows are rejected with a log. For arrows the full setup runs again with
    /// the current type and `movable`, which swaps in the visual for the new direction.
    /// </summary>
    public void SetDirection(Directions direction)
    {
        if(detonatorType != DetonatorType.ArrowDetonator && detonatorType != DetonatorType.MirrorArrowDetonator)
        {
            Debug.LogError("SetDirection for non arrow detonator");
            return;
        }
        SetDetonatorTypeAndDirection(detonatorType, direction, movable);
    }

    /// <summary>
    /// Re-applies the stored direction to the visual. This is needed after `Rotate` in silent mode,
    /// which changes only the field.
    /// </summary>
    public void CorrectDirection()
    {
        if(detonatorType == DetonatorType.ArrowDetonator || detonatorType == DetonatorType.MirrorArrowDetonator)
        {
            SetDetonatorTypeAndDirection(detonatorType, detonatorDirection, movable);
        }
    }

    /// <summary>
    /// Steps to the next `Directions` value, and anything past Left wraps to Up, so the cycle
    /// follows the enum's numeric order. Silent mode changes only the field and leaves the visual
    /// and lights stale until `CorrectDirection` runs. The board gets `OnRotate` with the old and
    /// new direction in both modes. `parent` is cast to `Board`, so this applies only on the grid.
    /// </summary>
    public void Rotate(bool silentMode = false)
    {
        if (detonatorType == DetonatorType.ArrowDetonator || detonatorType == DetonatorType.MirrorArrowDetonator)
        {
            Directions oldDirection = detonatorDirection;
            Directions newDirection = detonatorDirection + 1;
            if (newDirection > Directions.Left)
            {
                newDirection = Directions.Up;
            }
            if (silentMode)
            {
                detonatorDirection = newDirection;
            }
            else
            {
                SetDirection(newDirection);
                ((Board)parent).UpdateLights(false, false);
            }
            ((Board)parent).OnRotate(posX, posY, oldDirection, newDirection);
        }
    }

    /// <summary>
    /// Turns the piece to a given direction instead of stepping. It is ignored while frozen or for
    /// a hint, and the board may refuse through `CanRotate`. `OnRotate` runs first because it needs
    /// the old direction before `SetDirection` replaces it. Lights are rebuilt after the visual
    /// changes. Selection is then cleared without the selection sound, and the rotation sound plays
    /// in its place.
    /// </summary>
    public void RotateAndDeselect(Directions destination)
    {
        if(freezed || isHint)
        {
            return;
        }
        if (detonatorType == DetonatorType.ArrowDetonator || detonatorType == DetonatorType.MirrorArrowDetonator)
        {
            if(((Board)parent).CanRotate(posX, posY, destination))
            {
                ((Board)parent).OnRotate(posX, posY, detonatorDirection, destination);
                SetDirection(destination);
                ((Board)parent).UpdateLights(false, false);

                ClearBlinking(false);
                applicationModel.PlaySound(rotationSound);
            }
        }
    }

    /// <summary>
    /// The lit trigger waits until the inherited delay has run out, fires once per change, and
    /// tells the board which field lit up. The dark trigger fires when `lighten` is cleared while
    /// the lit animation is still recorded. Setting `isLightenAnimation` equal to `lighten` keeps
    /// the two in step.
    /// </summary>
    public override void UpdateAnimationState()
    {
        if (lighten && lightenAnimationDelayTimeLeft <= 0 && !isLightenAnimation)
        {
            Animator animator = currentActiveObject.GetComponent<Animator>();
            animator.SetTrigger("goToLight");
            ((Board)parent).OnFieldLightenUp(posX, posY);
            isLightenAnimation = lighten;
        }
        if (!lighten && isLightenAnimation)
        {
            Animator animator = currentActiveObject.GetComponent<Animator>();
            animator.SetTrigger("goToDark");
            isLightenAnimation = lighten;
        }
    }

    /// <summary>
    /// Lights one cell and returns whether a ray may go on past it. It returns false when out of
    /// bounds, at a Blocker, at a Gate whose direction differs from `detonatorDirection`, and at a
    /// mirror detonator. It returns true at an empty cell or another lit cell. `board` is indexed
    /// [layer][y][x]. `delayTime` is a copy, so its increases here reach only the strike effect and
    /// the nested `UpdateLight`. The caller learns of them only through `timeDelayNeeded`.
    /// </summary>
    public bool UpdateLightField(BoardPiece[][][] board, int x, int y, ref int prevX, ref int prevY,
        float delayTime, float delayIncreament, out bool timeDelayNeeded, out bool lightened, bool playSound, bool silentMode)
    {
        lightened = false;
        timeDelayNeeded = false;
        // Bounds come from the main layer. The width is taken from row 0, so every row is taken to
        // have the same width.
        if (y >= 0 && y < board[Board.BOARD_LAYER_MAIN].Length &&
            x >= 0 && x < board[Board.BOARD_LAYER_MAIN][0].Length)
        {
            // The floor layer holds the piece under the cell, here called the detector, and the
            // main layer holds the piece standing on it. Either one may be missing.
            BoardPiece detector = board[Board.BOARD_LAYER_FLOOR][y][x];
            BoardPiece hitted = board[Board.BOARD_LAYER_MAIN][y][x];

            if (detector || hitted)
            {
                if (hitted && hitted.GetBoardPieceType() == BoardPieceType.Blocker)
                {
                    return false;
                }
                if(hitted && hitted.GetBoardPieceType() == BoardPieceType.Gate && 
                    ((GateScript)hitted).GetGateDirection() != detonatorDirection)
                {
                    return false;
                }

                bool lightness = (detector && detector.IsLighten()) || 
                    (hitted && hitted.IsLighten());
                // If either piece reports `WasLightenBefore`, the cell is lit with no delay and
                // gets no strike effect or sound. Cells that only keep their earlier lighting
                // therefore do not replay their animation.
                bool wasLightness = (detector && detector.WasLightenBefore()) ||
                    (hitted && hitted.WasLightenBefore());

                // Silent mode lights without animation and only when neither piece is lit yet. The
                // main piece takes priority. The floor piece is lit only when the cell has no main
                // piece.
                if (silentMode)
                {
                    
                    if (!(detector && detector.IsLighten()))
                    {
                        if (!(hitted && hitted.IsLighten()))
                        {
                            if (hitted)
                            {
                                if (!hitted.IsLighten())
                                {
                                    lightened = true;
                                    hitted.SetLightenSilent(true);
                                    // Recursion happens only for a detonator that was not lit
                                    // before this call, and its whole pattern is lit silently with
                                    // zero delays.
                                    if (hitted.GetBoardPieceType() == BoardPieceType.Detonator)
                                    {
                                        ((DetonatorScript)hitted).UpdateLight(board, 0, 0, true);
                                    }
                                }
                            }
                            else
                            {
                                if (detector)
                                {
                                    lightened = true;
                                    detector.SetLightenSilent(true);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With a main piece, the floor under it is set dark at the same delay, and
                    // only the main piece lights up. A newly reached piece moves the local delay
                    // on by one step, so a chained detonator and the strike effect start after
                    // this cell.
                    if (hitted)
                    {
                        bool wasLightened = hitted.IsLighten();
                        if (wasLightness)
                        {
                            lightened = true;
                            hitted.SetLighten(true, 0);
                        }
                        else
                        {
                            lightened = true;
                            hitted.SetLighten(true, delayTime);
                            if (detector)
                            {
                                detector.SetLighten(false, delayTime);
                            }
                            timeDelayNeeded = true;
                            delayTime += delayIncreament;
                        }
                        // `wasLightened` is read before `SetLighten`, so a hit detonator spreads
                        // its own pattern only on the call that first reaches it. That limits the
                        // chain reaction to once per detonator in this pass.
                        if(!wasLightened && 
                            hitted.GetBoardPieceType() == BoardPieceType.Detonator)
                        {
                            ((DetonatorScript)hitted).UpdateLight(board, delayTime, delayIncreament, silentMode);
                        }
                    }
                    else if (detector)
                    {
                        if (wasLightness)
                        {
                            lightened = true;
                            detector.SetLighten(true, 0);
                        }
                        else
                        {
                            lightened = true;
                            detector.SetLighten(true, delayTime);
                            timeDelayNeeded = true;
                            delayTime += delayIncreament;
                        }
                    }

                    // Read after the `SetLighten` calls above, so it reflects the state this call
                    // just set.
                    bool lighted = (detector && detector.IsLighten()) || (hitted && hitted.IsLighten());

                    if (lighted && !wasLightness)
                    {
                        AudioClip sound = null;
                        // The effect sound is picked only when the caller asks for it.
                        // `UpdateLight` asks only until the first cell of a pattern reports lit.
                        if (playSound)
                        {
                            // effectSound, strikeEffectPC and strikeEffectMobile are indexed by
                            // (int)detonatorType. Their inspector order must follow the
                            // DetonatorType order listed in the tooltips, or the wrong effect plays
                            // or the index runs out of range.
                            sound = effectSound[(int)detonatorType];
                        }
                        
                        if (detector)
                        {
                            // The strike effect runs from (prevX, prevY) to this cell. It is
                            // placed on the floor piece and, below, on a gate, but never on other
                            // main pieces.
                            detector.SetStrike((isSmallScreenDevice ? strikeEffectMobile : strikeEffectPC)[(int)detonatorType], prevX, prevY, delayTime, sound);
                            
                        }
                        if (hitted && hitted.GetBoardPieceType() == BoardPieceType.Gate)
                        {
                            hitted.SetStrike((isSmallScreenDevice ? strikeEffectMobile : strikeEffectPC)[(int)detonatorType], prevX, prevY, delayTime, sound);
                        }

                        // Later strikes start from this cell. For a ray this chains the effects
                        // from cell to cell.
                        prevX = x;
                        prevY = y;
                    }
                }

                if (hitted && hitted.GetBoardPieceType() == BoardPieceType.Detonator &&
                    ((DetonatorScript)hitted).IsMirrorType())
                {
                    // The mirror detonator has still been lit above. Only the ray beyond it is
                    // stopped.
                    return false;
                }
                return true;
            }
            else
            {
                // An empty cell lets the ray through with no effect and leaves prevX/prevY as they
                // are, so the next strike starts from the last lit cell.
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Spreads light from this piece in the pattern its type sets. Called by the board, and
    /// recursively from `UpdateLightField` when a chain reaches another detonator.
    /// </summary>
    public void UpdateLight(BoardPiece[][][] board, float delayTime, float delayIncreament, bool silentMode=false)
    {
        bool lightened = false;
        bool timeDelayNeeded = false;

        int prevX = posX;
        int prevY = posY;

        // For the cross, star and circle patterns, every offset cell is checked once and the
        // return value is ignored. A blocker or mirror therefore affects only its own cell.
        // prevX/prevY are reset before each cell, so every strike starts at this detonator. The
        // delay cannot change between cells, so all of them light together.
        if (detonatorType == DetonatorType.CrossDetonator || detonatorType == DetonatorType.MirrorCrossDetonator)
        {
            bool playSound = true;
            for (int i = 0; i < CROSS_X.Length; ++i)
            {
                prevX = posX;
                prevY = posY;

                int x = posX + CROSS_X[i];
                int y = posY + CROSS_Y[i];
                UpdateLightField(board, x, y, ref prevX, ref prevY, 
                    delayTime, delayIncreament, out timeDelayNeeded, out lightened, playSound, silentMode);
                if (lightened)
                {
                    playSound = false;
                }
            }
        }
        else if (detonatorType == DetonatorType.StarDetonator || detonatorType == DetonatorType.MirrorStarDetonator)
        {
            bool playSound = true;
            for (int i = 0; i < STAR_X.Length; ++i)
            {
                prevX = posX;
                prevY = posY;

                int x = posX + STAR_X[i];
                int y = posY + STAR_Y[i];
                UpdateLightField(board, x, y, ref prevX, ref prevY, 
                    delayTime, delayIncreament, out timeDelayNeeded, out lightened, playSound, silentMode);
                if (lightened)
                {
                    playSound = false;
                }
            }
        }
        else if (detonatorType == DetonatorType.CircleDetonator || detonatorType == DetonatorType.MirrorCircleDetonator)
        {
            bool playSound = true;
            for (int i = 0; i < CIRCLE_X.Length; ++i)
            {
                prevX = posX;
                prevY = posY;

                int x = posX + CIRCLE_X[i];
                int y = posY + CIRCLE_Y[i];
                UpdateLightField(board, x, y, ref prevX, ref prevY, 
                    delayTime, delayIncreament, out timeDelayNeeded, out lightened, playSound, silentMode);
                if (lightened)
                {
                    playSound = false;
                }
            }
        }
        else if (detonatorType == DetonatorType.ArrowDetonator || detonatorType == DetonatorType.MirrorArrowDetonator) 
        {
            // The ray starts one step from the piece and keeps stepping while `UpdateLightField`
            // returns true. Each cell that needed a delay adds one increment, so with increment
            // 0.1 the cells reached light at d, d+0.1, d+0.2 and so on. For example, with step
            // (0,-1) from (4,4), the ray visits (4,3), (4,2), (4,1) and (4,0), then stops at y =
            // -1 as out of bounds.
            int x = posX + ARROW_X[(int)detonatorDirection];
            int y = posY + ARROW_Y[(int)detonatorDirection];
            // Sound is requested for every cell of the ray, but `UpdateLightField` uses it only on
            // cells it newly lights.
            while(UpdateLightField(board, x, y, ref prevX, ref prevY, 
                delayTime, delayIncreament, out timeDelayNeeded, out lightened, true, silentMode))
            {
                x += ARROW_X[(int)detonatorDirection];
                y += ARROW_Y[(int)detonatorDirection];
                if(timeDelayNeeded && !silentMode)
                {
                    delayTime += delayIncreament;
                }
            }
        }
    }

    /// <summary>
    /// Tints the sprite renderers found under the active visual. `GetComponentsInChildren` without
    /// `includeInactive` finds only renderers on active objects.
    /// </summary>
    private void SetColorOfCurrentObject(Color color)
    {
        SpriteRenderer[] spriteRenderers = currentActiveObject.GetComponentsInChildren<SpriteRenderer>();
        foreach(SpriteRenderer spriteRenderer in spriteRenderers)
        {
            spriteRenderer.color = color;
        }
    }

    /// <summary>
    /// Looks up the cursor manager once, creates the key info child at its offset, and starts it
    /// hidden. `StartBlinking` makes it visible.
    /// </summary>
    private void Start()
    {
        cursorManager = FindObjectOfType<CursorManager>();

        GameObject keyInfoObject = Instantiate(keyInfoPrefab, Vector3.zero, Quaternion.identity, transform);
        keyInfoObject.transform.localPosition = new Vector3(keyInfoOffsetX, keyInfoOffsetY, 0);
        keyIcon = keyInfoObject.GetComponent<KeyIconScript>();
        keyIcon.Init(-1);
        keyIcon.SetVisible(false);
    }

    /// <summary>
    /// The order matters because `SetColorOfCurrentObject` finds only active renderers. NORMAL
    /// activates the object before tinting it opaque, and INVICIBLE tints it transparent before
    /// deactivating.
    /// </summary>
    public void GoToState(AnimState newState)
    {
        if (newState == AnimState.NORMAL)
        {
            gameObject.SetActive(true);
            SetColorOfCurrentObject(new Color(1f, 1f, 1f, 1f));
        }
        else if (newState == AnimState.INVICIBLE)
        {
            SetColorOfCurrentObject(new Color(1f, 1f, 1f, 0f));
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// On the grid, a selected piece goes back to the toolbar when X is released or the right mouse
    /// button is pressed. This is blocked while frozen or when key info is disabled. The second
    /// call casts `parent` to `ToolbarScript`, so it expects the board call before it to have moved
    /// this piece into the toolbar.
    /// </summary>
    public override void Update()
    {
        base.Update();
        if(parent.GetBoardPieceHolderType() == BoardPieceHolderType.GRID)
        {
            if(isBlinking)
            {
                if (Input.GetKeyUp(KeyCode.X) || Input.GetMouseButtonDown(1))
                {
                    if (!freezed && !Control.detonatorsOnBoardKeyInfoDisabled)
                    {
                        ((Board)parent).TakeBlinkingDetonatorToToolbar();
                        ((ToolbarScript)parent).UpdateLights();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pulse: scale = 1 + (sin(2π·t/blinkingTime)·0.5 + 0.5)·blinkingScale, which ranges from 1 to
    /// 1 + blinkingScale. With blinkingScale 0.2 it is 1.1 at t = 0 and 1.2 at a quarter period. Z
    /// keeps `originalScale.z`.
    /// </summary>
    public void LateUpdate()
    {
        if (isBlinking)
        {
            blinkTime += Time.deltaTime;
            float scale = 1f + (Mathf.Sin(blinkTime / blinkingTime * 2 * Mathf.PI) * 0.5f + 0.5f) * blinkingScale;
            currentActiveObject.transform.localScale = new Vector3(scale * originalScale.x, scale * originalScale.y, originalScale.z);
        }
        // The countdown fades the markers linearly over its last `rotatorsDisappearingTime`
        // seconds, and then restores full opacity and hides them. For example, with 0.5 s for
        // fading and 0.25 s left, visibility is 0.5.
        if (displayRotatorsTimeLeft > 0)
        {
            displayRotatorsTimeLeft -= Time.deltaTime;
            if (displayRotatorsTimeLeft <= 0)
            {
                SetRotatorsVisibility(1f);
                ClearRotators();
            }
            else if (displayRotatorsTimeLeft < rotatorsDisappearingTime)
            {
                float visibility = displayRotatorsTimeLeft / rotatorsDisappearingTime;
                SetRotatorsVisibility(visibility);
            }
        }
        // Alpha = 0.5 − 0.5·cos(2π·time), with time running from 0 to `hintBlinksCount`. It starts
        // fully transparent and is opaque at every half cycle. With `hintTime` 3 and 3 blinks, 0.5
        // s gives time 0.5 and full opacity. Once `hintTime` is reached, the board is asked to
        // remove the hint.
        if(isHint)
        {
            hintCurrentTime += Time.deltaTime;
            if(hintCurrentTime >= hintTime)
            {
                ((Board)parent).DestroyHint();
            }
            else
            {
                float time = hintCurrentTime / hintTime * hintBlinksCount;

                float a = -Mathf.Cos(time * 2 * Mathf.PI) * 0.5f + 0.5f;
                SetColorOfCurrentObject(new Color(1f, 1f, 1f, a));
            }
        }
    }

    /// <summary>
    /// Only active renderers are changed (`includeInactive` false). Visual children that are
    /// inactive keep their sorting layer.
    /// </summary>
    private void SetSortingLayer(string layerName)
    {
        SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>(false);
        foreach(SpriteRenderer spriteRenderer in spriteRenderers)
        {
            spriteRenderer.sortingLayerName = layerName;
        }
    }

    /// <summary>
    /// Pointer and position are recorded before the clicking check, so dragging still works when
    /// clicking is off. In the toolbar a click toggles selection, and it selects only when no
    /// toolbar piece is selected or a board piece is. On the grid a click toggles too, but it will
    /// not select while a toolbar piece is selected; that case is handled in `OnMouseUp` as a swap.
    /// </summary>
    private void OnMouseDown()
    {
        if(!movable || freezed || isHint)
        {
            return;
        }
        lastMousePosition = Input.mousePosition;
        startDragPosition = transform.position;

        if(!Control.allowDetonatorClicking)
        {
            return;
        }

        if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.TOOLBAR)
        {
            if(!Control.allowToolbarClicking)
            {
                return;
            }

            if(isActiveInToolbar)
            {
                if(isBlinking)
                {
                    ClearBlinking(true);
                }
                else
                {
                    bool toolbarSelection = parent.IsAnySelected(true);
                    bool boardSelection = parent.IsAnySelected(false);
                    if(!toolbarSelection || boardSelection)
                    {
                        parent.ClearSelection(true);
                        StartBlinking();
                    }
                }
            }
        }
        else if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.GRID)
        {
            if(isBlinking)
            {
                ClearBlinking(true);
            }
            else if(!parent.IsAnySelected(true))
            {
                StartBlinking();
            }
        }
    }

    /// <summary>
    /// The dead zone is measured from the press point, because `lastMousePosition` is not updated
    /// until the drag begins, so small jitters cannot start one. On the first real move, selection
    /// and light animation are cleared, the piece goes to the dragged layer, and the holder is
    /// told. A toolbar holder records the move. A board detaches the piece and relights without it.
    /// </summary>
    private void OnMouseDrag()
    {
        if(!movable || freezed || !Control.allowDragAndDrop || isHint)
        {
            return;
        }

        if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.TOOLBAR)
        {
            if(!isActiveInToolbar)
            {
                return;
            }
        }

        Vector3 dragVector =
            Camera.main.ScreenToWorldPoint(Input.mousePosition) -
            Camera.main.ScreenToWorldPoint(lastMousePosition);
        if (!isDragging && dragVector.magnitude <= touchDeadZone)
        {
            return;
        }

        lastMousePosition = Input.mousePosition;

        if (!isDragging)
        {
            ClearBlinking(false);
            parent.ClearSelection(true);
            ClearAnimation(false);

            SetSortingLayer("DraggedElements");

            isDragging = true;
            if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.TOOLBAR)
            {
                ((ToolbarScript)parent).DetonatorStartMove(detonatorType);
            }
            else
            {
                ((Board)parent).DettachDetonator(posX, posY, this);
                ((Board)parent).UpdateLights(false, false);
            }
        }

        transform.position += dragVector;
    }

    /// <summary>
    /// The piece snaps back to its start position and the holder places it again. Only the toolbar
    /// gets the `cancel` flag. `OnMouseUp` calls this before it checks drop targets.
    /// </summary>
    public void StopDragging(bool cancel)
    {
        if (!isDragging)
        {
            return;
        }
        isDragging = false;

        SetSortingLayer("BoardElements");

        transform.position = startDragPosition;
        if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.TOOLBAR)
        {
            ((ToolbarScript)parent).DetonatorBackOnPosition(detonatorType, cancel);
        }
        else
        {
            ((Board)parent).AttachDetonator(this);
        }
    }

    /// <summary>
    /// The board detached this piece and relit when the drag began, so the lights are rebuilt after
    /// it is attached again.
    /// </summary>
    public void CancelDragging()
    {
        if (!isDragging)
        {
            return;
        }
        StopDragging(true);
        if(parent.GetBoardPieceHolderType() == BoardPieceHolderType.GRID)
        {
            ((Board)parent).UpdateLights(false, false);
        }
    }

    /// <summary>
    /// Casts a ray along +z from the pointer's world point, with length −z + 100, so it reaches 100
    /// units past the z = 0 plane. Without a drag, the release counts only if it is over this
    /// piece. After a drag, the hits are checked for a drop target. At the end the holder's lights
    /// are rebuilt, with the holder's type read again because a drop may have changed it.
    /// </summary>
    private void OnMouseUp()
    {
        if (!movable || freezed || isHint)
        {
            return;
        }
        Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        RaycastHit[] hits = Physics.RaycastAll(new Ray(point, Vector3.forward), -point.z + 100);
        
        if(!isDragging)
        {
            bool hitThisPiece = false;
            foreach (RaycastHit hit in hits)
            {
                BoardPiece piece = hit.collider.gameObject.GetComponent<BoardPiece>();
                if (piece == this)
                {
                    hitThisPiece = true;
                    break;
                }
            }
            if (!hitThisPiece)
            {
                return;
            }
        }

        bool attached = false;

        if (isDragging)
        {
            StopDragging(false);

            foreach (RaycastHit hit in hits)
            {
                BoardPiece piece = hit.collider.gameObject.GetComponent<BoardPiece>();
                if (piece && piece != this)
                {
                    // Drops from an active toolbar piece are accepted on a board field that
                    // `IsEmptyField` confirms, or on a movable detonator that sits on the grid,
                    // which is then swapped.
                    if(isActiveInToolbar && parent.GetBoardPieceHolderType() == BoardPieceHolderType.TOOLBAR)
                    {
                        if (piece.GetBoardPieceType() == BoardPieceType.EmptyField &&
                            ((ToolbarScript)parent).GetBoard().IsEmptyField(piece.GetPosOnGridX(), piece.GetPosOnGridY()))
                        {
                            transform.position = startDragPosition;
                            ((ToolbarScript)parent).DraggedToEmptyField(this, piece.gameObject.GetComponent<BoardPiece>());
                            attached = true;
                            break;
                        }
                        else if (piece.GetBoardPieceType() == BoardPieceType.Detonator && piece.IsMovable() &&
                            ((DetonatorScript)piece).GetParent().GetBoardPieceHolderType() == BoardPieceHolderType.GRID)
                        {
                            transform.position = startDragPosition;
                            ((Board)((DetonatorScript)piece).parent).SwapToolbarWithGrid(this, (DetonatorScript)piece);
                            attached = true;
                            break;
                        }
                    }
                    else if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.GRID)
                    {
                        // Dropping a grid piece onto its own field counts as placed, with nothing
                        // to do.
                        if (piece.GetBoardPieceType() == BoardPieceType.EmptyField &&
                            piece.GetPosOnGridX() == posX && piece.GetPosOnGridY() == posY)
                        {
                            attached = true;
                            break;
                        }

                        if ((piece.GetBoardPieceType() == BoardPieceType.EmptyField &&
                            ((Board)parent).IsEmptyField(piece.GetPosOnGridX(), piece.GetPosOnGridY())) ||
                            (piece.GetBoardPieceType() == BoardPieceType.Detonator &&
                            piece.IsMovable() &&
                            ((DetonatorScript)piece).GetParent().GetBoardPieceHolderType() == BoardPieceHolderType.GRID))
                        {
                            transform.position = startDragPosition;
                            // An empty field or a movable grid detonator elsewhere makes the board
                            // move this piece there through `DragReplace`.
                            if (posX != piece.GetPosOnGridX() || posY != piece.GetPosOnGridY())
                            {
                                ((Board)parent).DragReplace(this, piece.gameObject.GetComponent<BoardPiece>());
                                attached = true;
                                break;
                            }
                        }
                    }
                }
                // This check runs for every hit, including hits that have no `BoardPiece`.
                // Dropping a grid piece on a `SkipAnimationArea` removes it from the board, and
                // adds it to the toolbar only when toolbar clicking is allowed.
                if(parent.GetBoardPieceHolderType() == BoardPieceHolderType.GRID)
                {
                    SkipAnimationArea skipAnimationArea = hit.collider.gameObject.GetComponentInChildren<SkipAnimationArea>();
                    if(skipAnimationArea)
                    {
                        ((Board)parent).SetBoard(posX, posY, null);
                        if(Control.allowToolbarClicking)
                        {
                            FindObjectOfType<ToolbarScript>().AddDetonator(this, true, false);
                        }
                        attached = true;
                        break;
                    }
                }
            }
            // A toolbar drag with no accepted target is reported back as cancelled.
            if (!attached && parent.GetBoardPieceHolderType() == BoardPieceHolderType.TOOLBAR)
            {
                ((ToolbarScript)parent).DetonatorBackOnPosition(detonatorType, true);
            }
            if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.GRID)
            {
                ((Board)parent).UpdateLights(false, false);
            }
            else
            {
                ((ToolbarScript)parent).UpdateLights();
            }
        }
        else if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.TOOLBAR)
        {
            if(Control.allowToolbarClicking)
            {
                // A plain click on a toolbar piece goes to `ToolbarScript.AddDetonator` with a
                // null piece. Lights are rebuilt only when it reports a move or swap, with the
                // holder type read again.
                bool movedOrSwapped = ((ToolbarScript)parent).AddDetonator(null, true, false);
                if (movedOrSwapped)
                {
                    if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.GRID)
                    {
                        ((Board)parent).UpdateLights(false, false);
                    }
                    else
                    {
                        ((ToolbarScript)parent).UpdateLights();
                    }
                }
            }
        }
        else if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.GRID)
        {
            // A plain click on a grid piece first tries to swap it with the selected toolbar
            // piece. If that fails, it asks the board to `Replace` it. The holder type is read
            // again after each call because the piece may have moved to the toolbar.
            bool swapped = ((Board)parent).SwapToolbarWithGrid(null, this);
            if (swapped)
            {
                if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.GRID)
                {
                    ((Board)parent).UpdateLights(false, false);
                }
                else
                {
                    ((ToolbarScript)parent).UpdateLights();
                }
            }
            else
            {
                swapped = ((Board)parent).Replace(this);
                if (swapped)
                {
                    if (parent.GetBoardPieceHolderType() == BoardPieceHolderType.GRID)
                    {
                        ((Board)parent).UpdateLights(false, false);
                    }
                    else
                    {
                        ((ToolbarScript)parent).UpdateLights();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The highlight cursor is skipped for frozen and hint pieces. `OnMouseExit` always restores
    /// the normal cursor.
    /// </summary>
    public void OnMouseEnter()
    {
        if (freezed || isHint)
        {
            return;
        }
        cursorManager.SetCursorLighten();
    }

    public void OnMouseExit()
    {
        cursorManager.SetNormalCursor();
    }
}
