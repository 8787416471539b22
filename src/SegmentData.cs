using System.Collections.Generic;

/// <summary>
/// A group of levels in a stage; all but the first segment of a stage are bought with keys.
/// </summary>
public class SegmentData
{
	public int keysNeededToUnlock;
	public List<LevelData> levels;
}
