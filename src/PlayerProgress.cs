using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's saved state, written whole with BinaryFormatter. Stages, segments and levels are
/// numbered from 1 in every call, as ApplicationModel numbers them; the lists keep one entry per
/// stage at index stage - 1. A stage is open when its first segment is unlocked: at start only
/// stage 1 segment 1 is, completing a stage's last level opens the next stage, and the other
/// segments are bought with keys. Which levels of an open segment can be played is worked out by
/// ApplicationModel from the completed levels and the stage configs.
/// </summary>
[Serializable]
public class PlayerProgress
{
	private int keysCount;
	private int segmentsPerStage;

	private List<List<bool>> levelsComplete = new List<List<bool>>();
	private List<List<bool>> levelsCompleteWithBonus = new List<List<bool>>();
	private List<List<bool>> levelsCompleteWithoutUndoOrRestart = new List<List<bool>>();
	private List<List<bool>> segmentsUnlocked = new List<List<bool>>();
	/// <summary>
	/// Set when a stage is unlocked; IsStageUnlockAnimationToShow reads and clears it.
	/// </summary>
	private List<bool> stagesUnlockAnimationToShow = new List<bool>();

	private List<List<bool>> tutorialsWatched = new List<List<bool>>();
	private List<bool> tutorialsComplete = new List<bool>();
	private List<bool> tutorialsDisplayed = new List<bool>();

	public PlayerProgress(List<int> levelsCountInTutorialStages, List<int> levelsCountInStages, int segmentsPerStage)
	{
		this.segmentsPerStage = segmentsPerStage;
		keysCount = 0;
		FixSaveVersion(levelsCountInTutorialStages, levelsCountInStages);
		segmentsUnlocked[0][0] = true;
	}

	/// <summary>
	/// Fits the lists to the current stage configs: stages and levels added since the save start
	/// locked and not complete, and entries for levels that are gone are dropped.
	/// </summary>
	public void FixSaveVersion(List<int> levelsCountInTutorialStages, List<int> levelsCountInStages)
	{
		Resize(tutorialsComplete, levelsCountInTutorialStages.Count);
		Resize(tutorialsDisplayed, levelsCountInTutorialStages.Count);
		Resize(tutorialsWatched, levelsCountInTutorialStages);

		List<int> segmentsCountInStages = new List<int>();
		for (int i = 0; i < levelsCountInStages.Count; i++)
		{
			segmentsCountInStages.Add(segmentsPerStage);
		}
		Resize(stagesUnlockAnimationToShow, levelsCountInStages.Count);
		Resize(segmentsUnlocked, segmentsCountInStages);
		Resize(levelsComplete, levelsCountInStages);
		Resize(levelsCompleteWithBonus, levelsCountInStages);
		Resize(levelsCompleteWithoutUndoOrRestart, levelsCountInStages);
	}

	private static void Resize(List<bool> list, int count)
	{
		if (list.Count > count)
		{
			list.RemoveRange(count, list.Count - count);
		}
		while (list.Count < count)
		{
			list.Add(false);
		}
	}

	private static void Resize(List<List<bool>> lists, List<int> counts)
	{
		if (lists.Count > counts.Count)
		{
			lists.RemoveRange(counts.Count, lists.Count - counts.Count);
		}
		while (lists.Count < counts.Count)
		{
			lists.Add(new List<bool>());
		}
		for (int i = 0; i < counts.Count; i++)
		{
			Resize(lists[i], counts[i]);
		}
	}

	private static int CountTrue(List<bool> list)
	{
		int count = 0;
		foreach (bool value in list)
		{
			if (value)
			{
				count++;
			}
		}
		return count;
	}

	// -----------------------------------------------------------------------------------------
	// levels
	// -----------------------------------------------------------------------------------------

	/// <summary>
	/// Records a win. A win with the key gives a key only the first time the level is won with
	/// it. Returns true when this win unlocked the next stage, which the last level of a stage
	/// does the first time it is completed.
	/// </summary>
	public bool LevelComplete(int stage, int level, bool withKey, bool withoutUndoOrRestart)
	{
		levelsComplete[stage - 1][level - 1] = true;
		if (withKey && !levelsCompleteWithBonus[stage - 1][level - 1])
		{
			levelsCompleteWithBonus[stage - 1][level - 1] = true;
			keysCount++;
		}
		if (withoutUndoOrRestart)
		{
			levelsCompleteWithoutUndoOrRestart[stage - 1][level - 1] = true;
		}

		if (level == levelsComplete[stage - 1].Count && stage < segmentsUnlocked.Count && !IsSegmentUnlocked(stage + 1, 1))
		{
			UnlockStage(stage + 1);
			return true;
		}
		return false;
	}

	private void UnlockStage(int stage)
	{
		segmentsUnlocked[stage - 1][0] = true;
		stagesUnlockAnimationToShow[stage - 1] = true;
	}

	public bool IsLevelComplete(int stage, int level)
	{
		return levelsComplete[stage - 1][level - 1];
	}

	public bool IsLevelCompleteWithBonus(int stage, int level)
	{
		return levelsCompleteWithBonus[stage - 1][level - 1];
	}

	public int GetLevelsCompleteCount(int stage)
	{
		return CountTrue(levelsComplete[stage - 1]);
	}

	public int GetLevelsCompleteWithBonusCount(int stage)
	{
		return CountTrue(levelsCompleteWithBonus[stage - 1]);
	}

	/// <summary>
	/// Distinct levels of all stages ever won without undo or restart.
	/// </summary>
	public int GetLevelsCompleteWithoutUndoOrRestartCount()
	{
		int count = 0;
		foreach (List<bool> stageLevels in levelsCompleteWithoutUndoOrRestart)
		{
			count += CountTrue(stageLevels);
		}
		return count;
	}

	// -----------------------------------------------------------------------------------------
	// stages, segments and keys
	// -----------------------------------------------------------------------------------------

	/// <summary>
	/// True once for a stage that was unlocked: the flag is cleared by this call.
	/// </summary>
	public bool IsStageUnlockAnimationToShow(int stage)
	{
		if (stagesUnlockAnimationToShow[stage - 1])
		{
			stagesUnlockAnimationToShow[stage - 1] = false;
			return true;
		}
		return false;
	}

	public bool IsSegmentUnlocked(int stage, int segment)
	{
		return segmentsUnlocked[stage - 1][segment - 1];
	}

	/// <summary>
	/// Spends keysPrice keys; the caller checks that there are enough.
	/// </summary>
	public void UnlockSegment(int stage, int segment, int keysPrice)
	{
		keysCount -= keysPrice;
		segmentsUnlocked[stage - 1][segment - 1] = true;
	}

	public int GetKeysCount()
	{
		return keysCount;
	}

	// -----------------------------------------------------------------------------------------
	// tutorials
	// -----------------------------------------------------------------------------------------

	public void TutorialWatched(int stage, int level)
	{
		tutorialsWatched[stage - 1][level - 1] = true;
	}

	/// <summary>
	/// Every tutorial level of every stage was played through without skipping.
	/// </summary>
	public bool IsAllTutorialsWatched()
	{
		foreach (List<bool> stageTutorials in tutorialsWatched)
		{
			if (CountTrue(stageTutorials) < stageTutorials.Count)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The stage's last tutorial level was completed.
	/// </summary>
	public void TutorialComplete(int stage)
	{
		tutorialsComplete[stage - 1] = true;
	}

	/// <summary>
	/// The stage's tutorial was passed or skipped.
	/// </summary>
	public void TutorialDisplayed(int stage)
	{
		tutorialsDisplayed[stage - 1] = true;
	}

	// -----------------------------------------------------------------------------------------
	// debug
	// -----------------------------------------------------------------------------------------

	public void DebugUnlockAll()
	{
		for (int stage = 1; stage <= segmentsUnlocked.Count; stage++)
		{
			DebugUnlockAll(stage, -1);
		}
	}

	/// <summary>
	/// Unlocks the stage's segments up to the given one; -1 unlocks all of them.
	/// </summary>
	public void DebugUnlockAll(int stage, int segment)
	{
		int lastSegment = (segment < 0) ? segmentsUnlocked[stage - 1].Count : segment;
		for (int i = 0; i < lastSegment; i++)
		{
			segmentsUnlocked[stage - 1][i] = true;
		}
	}

	public void DebugUnlockLevel(int stage, int level, bool withBonus)
	{
		levelsComplete[stage - 1][level - 1] = true;
		if (withBonus)
		{
			levelsCompleteWithBonus[stage - 1][level - 1] = true;
		}
	}

	public void AddKeysDebug(int keys)
	{
		keysCount += keys;
	}

	private static string ToMarks(List<bool> list)
	{
		string marks = "";
		foreach (bool value in list)
		{
			marks += value ? "1" : "0";
		}
		return marks;
	}

	public void PrintLog()
	{
		string log = "Player progress: keys " + keysCount;
		for (int i = 0; i < segmentsUnlocked.Count; i++)
		{
			log += "\n stage " + (i + 1) +
				": segments " + ToMarks(segmentsUnlocked[i]) +
				", complete " + ToMarks(levelsComplete[i]) +
				", with key " + ToMarks(levelsCompleteWithBonus[i]) +
				", without undo " + ToMarks(levelsCompleteWithoutUndoOrRestart[i]);
		}
		for (int i = 0; i < tutorialsWatched.Count; i++)
		{
			log += "\n tutorial " + (i + 1) +
				": watched " + ToMarks(tutorialsWatched[i]) +
				", complete " + tutorialsComplete[i] +
				", displayed " + tutorialsDisplayed[i];
		}
		Debug.Log(log);
	}
}
