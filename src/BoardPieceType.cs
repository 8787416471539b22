/// <summary>
/// What a board piece is. The floor field is named both None and EmptyField.
/// </summary>
public enum BoardPieceType
{
	None,
	Blocker,
	Gate,
	Detonator,
	Mine,
	StayAliver,
	Star,
	EmptyField = None
}
