/// <summary>
/// Switches for what the player may do; Board.LoadLevel resets them and tutorials change them.
/// </summary>
public static class Control
{
	public static bool allowDetonatorClicking = true;
	public static bool allowToolbarClicking = true;
	public static bool allowDragAndDrop = true;
	public static bool allowRotation = true;
	public static bool detonatorsRotatorsLocked = false;
	public static bool detonatorsRotatorsDisabled = false;
	public static bool detonatorsOnBoardKeyInfoDisabled = false;
}
