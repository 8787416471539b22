using UnityEngine;

/// <summary>
/// A mine: the level is won when every mine is lit.
/// </summary>
public class MineScript : BlockerScript
{
	public override BoardPieceType GetBoardPieceType ()
	{
		return BoardPieceType.Mine;
	}
}
