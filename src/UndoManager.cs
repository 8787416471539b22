/*
 * Keeps a stack of board moves and reverses the most recent one on request, moving detonators back
 * between board and toolbar or restoring an arrow's direction. Undo sets a flag while it runs, so
 * AddMove drops any moves reported during the reversal instead of pushing them. Lock stops both
 * recording and undoing, and nothing in this class clears it. Every Undo branch ends by refreshing
 * the board's lights.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UndoManager
{
	private Board board;
	private ToolbarScript toolbar;
	/// <summary>
	/// True only while Undo is running, so AddMove ignores moves reported during the reversal.
	/// </summary>
	private bool isUndoOperationNow;
	private bool locked;

	private Stack<BoardMove> moves = new Stack<BoardMove> ();

	public UndoManager (Board board, ToolbarScript toolbar)
	{
		this.board = board;
		this.toolbar = toolbar;
	}

	public void Lock ()
	{
		locked = true;
	}

	public void Reset ()
	{
		moves.Clear ();
	}

	public void AddMove (BoardMove move)
	{
		if (isUndoOperationNow || locked)
			return;
		moves.Push (move);
	}

	public int GetMovesCount ()
	{
		return moves.Count;
	}

	public void Undo ()
	{
		// With an empty stack or a lock, nothing is popped and nothing changes.
		if (moves.Count <= 0 || locked)
			return;
		
		BoardMove move = moves.Pop ();

		isUndoOperationNow = true;
		if (move.moveType == BoardMove.BoardMoveType.ADD_TO_TOOLBAR) {
			// A detonator added to the board is sent back by pulling it off its target cell and
			// returning it to the toolbar.
			DetonatorScript detonator = board.RetrieveDetonator (move.toX, move.toY);
			toolbar.AddDetonator (detonator, false, false);
			board.UpdateLights (false, false);
		} else if (move.moveType == BoardMove.BoardMoveType.MOVE_BOARD_TO_TOOLBAR) {
			// The detonator is taken back out of the toolbar slot it went to and placed on its
			// original floor cell, with its old direction for arrow types.
			DetonatorScript detonator = toolbar.RetrieveDetonator ((int)move.toSlot, false);

			BoardPiece piece = board.GetBoardPiece (Board.BOARD_LAYER_FLOOR, move.fromX, move.fromY);
			board.EmptyFieldClicked ((EmptyFieldScript)piece, detonator);
			if (detonator.GetDetonatorType () == DetonatorType.ArrowDetonator ||
			    detonator.GetDetonatorType () == DetonatorType.MirrorArrowDetonator) {
				detonator.SetDirection (move.fromDirection);
			}
			board.UpdateLights (false, false);
		} else if (move.moveType == BoardMove.BoardMoveType.MOVE_TOOLBAR_TO_BOARD_REPLACE) {
			// Both detonators are taken out first and then swapped back: the board one to the
			// toolbar, and the toolbar one onto the cell with toDirection.
			DetonatorScript detonatorBoard = board.RetrieveDetonator (move.toX, move.toY);
			DetonatorScript detonatorToolbar = toolbar.RetrieveDetonator ((int)move.toSlot, false);

			BoardPiece piece = board.GetBoardPiece (Board.BOARD_LAYER_FLOOR, move.toX, move.toY);

			toolbar.AddDetonator (detonatorBoard, false, false);

			board.EmptyFieldClicked ((EmptyFieldScript)piece, detonatorToolbar);
			if (detonatorToolbar.GetDetonatorType () == DetonatorType.ArrowDetonator ||
			    detonatorToolbar.GetDetonatorType () == DetonatorType.MirrorArrowDetonator) {
				detonatorToolbar.SetDirection (move.toDirection);
			}
			board.UpdateLights (false, false);
		} else if (move.moveType == BoardMove.BoardMoveType.MOVE_BOARD_TO_BOARD) {
			// A board-to-board move is undone by swapping the two cells again.
			board.Replace (move.fromX, move.fromY, move.toX, move.toY);
			board.UpdateLights (false, false);
		} else if (move.moveType == BoardMove.BoardMoveType.MOVE_ROTATE) {
			DetonatorScript detonatorScript = (DetonatorScript)board.GetBoardPiece (Board.BOARD_LAYER_MAIN, move.fromX, move.fromY);
			// Rotation undo only resets fromDirection, and only for arrow detonators.
			if (detonatorScript.GetDetonatorType () == DetonatorType.ArrowDetonator ||
			    detonatorScript.GetDetonatorType () == DetonatorType.MirrorArrowDetonator) {
				detonatorScript.SetDirection (move.fromDirection);
			}
			board.UpdateLights (false, false);
		}
		isUndoOperationNow = false;
	}
}
