/// <summary>
/// The character of each piece in a level file. Immovable detonators are 'A' to 'N' and the same
/// detonators movable are 'a' to 'n' (each movable one is its immovable one plus 32), MirrorUp
/// first and Cross last, so both groups can be tested as ranges.
/// </summary>
public enum BoardPieceCharSignature
{
	Undefined = '\0',
	EmptyField = '.',
	Hole = '_',
	Blocker = '#',
	GateUp = '8',
	GateRight = '6',
	GateDown = '2',
	GateLeft = '4',
	Mine = '*',
	Star = '$',
	StayAliver = '@',

	ImmovableDetonatorMirrorUp = 'A',
	ImmovableDetonatorMirrorRight = 'B',
	ImmovableDetonatorMirrorDown = 'C',
	ImmovableDetonatorMirrorLeft = 'D',
	ImmovableDetonatorMirrorCross = 'E',
	ImmovableDetonatorMirrorStar = 'F',
	ImmovableDetonatorMirrorCircle = 'G',
	ImmovableDetonatorArrowUp = 'H',
	ImmovableDetonatorArrowRight = 'I',
	ImmovableDetonatorArrowDown = 'J',
	ImmovableDetonatorArrowLeft = 'K',
	ImmovableDetonatorStar = 'L',
	ImmovableDetonatorCircle = 'M',
	ImmovableDetonatorCross = 'N',

	DetonatorMirrorUp = 'a',
	DetonatorMirrorRight = 'b',
	DetonatorMirrorDown = 'c',
	DetonatorMirrorLeft = 'd',
	DetonatorMirrorCross = 'e',
	DetonatorMirrorStar = 'f',
	DetonatorMirrorCircle = 'g',
	DetonatorArrowUp = 'h',
	DetonatorArrowRight = 'i',
	DetonatorArrowDown = 'j',
	DetonatorArrowLeft = 'k',
	DetonatorStar = 'l',
	DetonatorCircle = 'm',
	DetonatorCross = 'n',

	ImmovableDetonatorCrossDown = ImmovableDetonatorCross,
	MovableDetonatorMirrorUp = DetonatorMirrorUp,
	MovableDetonatorCrossDown = DetonatorCross
}
