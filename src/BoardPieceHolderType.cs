/// <summary>
/// Who holds a piece: the board (named GRID, BOARD and Board) or the toolbar.
/// </summary>
public enum BoardPieceHolderType
{
	GRID,
	TOOLBAR,
	BOARD = GRID,
	Board = GRID
}
