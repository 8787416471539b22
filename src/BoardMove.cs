/// <summary>
/// One player move, kept by the UndoManager. Only the fields of its move type are set.
/// </summary>
public class BoardMove
{
	public enum BoardMoveType
	{
		MOVE_BOARD_TO_BOARD,
		MOVE_BOARD_TO_TOOLBAR,
		MOVE_TOOLBAR_TO_BOARD,
		MOVE_TOOLBAR_TO_BOARD_REPLACE,
		MOVE_ROTATE,
		/// <summary>
		/// Undone by taking the detonator at toX, toY back to the toolbar.
		/// </summary>
		ADD_TO_TOOLBAR = MOVE_TOOLBAR_TO_BOARD
	}

	public BoardMoveType moveType;
	public DetonatorType fromSlot;
	public DetonatorType toSlot;
	public Directions fromDirection;
	public Directions toDirection;
	public int fromX;
	public int fromY;
	public int toX;
	public int toY;
}
