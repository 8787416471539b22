using System.IO;
using UnityEngine;
using Xunit;

public class ScratchPlayTests
{
	[Fact]
	public void Scratch()
	{
		TestGame.Start();
		TestGame.OpenLevel(1, 1);
		TestGame.Run("key Q", "cell 0 1", "key Q", "cell 1 1", "key Q", "cell 2 1", "frames 400", "button NextLevelWithoutBonusButton", "frames 200");
		ToolbarScript t = TestGame.Find<ToolbarScript>();
		string s = "toolbar " + t.transform.position + " scale " + t.transform.localScale + " vertical " + t.IsVertical() + "\n";
		for (int i = 0; i < 2; i++) s += i + ": slot " + t.GetSlotPosition((DetonatorType)i) + " det " + t.GetDetonator(i, 0).transform.position + "\n";
		foreach (ToolbarSlot sl in Object.FindObjectsOfType<ToolbarSlot>()) s += sl.name + " " + sl.transform.position + " parent " + sl.transform.parent.position + "\n";
		File.WriteAllText("/tmp/play1/scratch.txt", s);
	}
}
