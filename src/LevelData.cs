using System.Collections.Generic;

/// <summary>
/// One level of a stage: its number in the stage (from 1), the level file name, whether it has a
/// key to win, and the levels of the stage that completing it unlocks.
/// </summary>
public class LevelData
{
	public int levelNumber;
	public string levelName;
	public bool levelHasKey;
	public List<int> unlockedLevels;
}
