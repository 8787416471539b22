/// <summary>
/// Up to Left run clockwise and must stay consecutive: rotation adds one and wraps after Left,
/// and the arrow step tables are indexed by these values (0 is no step).
/// </summary>
public enum Directions
{
	Undefined = 0,
	Up = 1,
	Right = 2,
	Down = 3,
	Left = 4,
	NONE = Undefined
}
