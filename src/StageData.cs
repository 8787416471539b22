using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One stage's configuration, read by XmlSerializer from Resources/stage&lt;N&gt;.xml. Levels are
/// numbered from 1 within the stage by their levelNumber; segments are numbered from 1 too.
/// </summary>
public class StageData
{
	public List<SegmentData> segments;

	/// <summary>
	/// The level whose levelNumber is the given one, or null when the stage has none.
	/// </summary>
	public LevelData GetLevelData(int level)
	{
		foreach (SegmentData segment in segments)
		{
			foreach (LevelData levelData in segment.levels)
			{
				if (levelData.levelNumber == level)
				{
					return levelData;
				}
			}
		}
		return null;
	}

	public int GetLevelsCount()
	{
		int count = 0;
		foreach (SegmentData segment in segments)
		{
			count += segment.levels.Count;
		}
		return count;
	}

	/// <summary>
	/// Levels that have a key (a star) to win.
	/// </summary>
	public int GetLevelsWithBonusCount()
	{
		int count = 0;
		foreach (SegmentData segment in segments)
		{
			foreach (LevelData levelData in segment.levels)
			{
				if (levelData.levelHasKey)
				{
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Both results are 1-based: the segment holding the level and the level's place in it. A
	/// level the stage does not hold gives 0 and 0.
	/// </summary>
	public void GetSegmentAndLevelNumberInSegment(int level, out int segment, out int levelInSegment)
	{
		for (int i = 0; i < segments.Count; i++)
		{
			for (int j = 0; j < segments[i].levels.Count; j++)
			{
				if (segments[i].levels[j].levelNumber == level)
				{
					segment = i + 1;
					levelInSegment = j + 1;
					return;
				}
			}
		}
		segment = 0;
		levelInSegment = 0;
	}

	public void PrintLog()
	{
		string log = "Stage: " + segments.Count + " segments, " + GetLevelsCount() + " levels";
		for (int i = 0; i < segments.Count; i++)
		{
			log += "\n segment " + (i + 1) + ", keys to unlock " + segments[i].keysNeededToUnlock + ":";
			foreach (LevelData levelData in segments[i].levels)
			{
				log += "\n  " + levelData.levelNumber + " " + levelData.levelName +
					(levelData.levelHasKey ? " (key)" : "") +
					" unlocks " + string.Join(",", levelData.unlockedLevels);
			}
		}
		Debug.Log(log);
	}
}
