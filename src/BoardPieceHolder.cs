/// <summary>
/// Something that holds board pieces: the Board or the ToolbarScript.
/// </summary>
public interface BoardPieceHolder
{
	BoardPieceHolderType GetBoardPieceHolderType();

	/// <summary>
	/// With alsoOtherHolder the other holder's selection is tested too.
	/// </summary>
	bool IsAnySelected(bool alsoOtherHolder);

	void ClearSelection(bool alsoOtherHolder);
}
