using System;
using Xunit;

public class ProgressTests
{
	[Fact]
	public void Dbg()
	{
		TestGame.Start();
		TestGame.Run("button PlayButton", "frames 120", "button CheatUnlockAllLevelsButton", "frames 2", "button Stage3Button", "frames 120", "button Level4Button", "frames 400", "button StoryPlayButton", "frames 60");
		Board board = TestGame.Find<Board>();
		string s = "";
		int hx, hy; BoardPieceCharSignature h;
		bool ok = board.GetHint(out hx, out hy, out h);
		TestGame.Run("button HintButton", "frames 10");
		string d = "";
		foreach (DetonatorScript det in UnityEngine.Object.FindObjectsOfType<DetonatorScript>()) d += det.GetDetonatorType() + "@" + det.GetPosOnGridX() + "," + det.GetPosOnGridY() + " parent " + det.GetParent() + "; ";
		Assert.Fail(s + " hint " + ok + " " + hx + " " + hy + " " + h + "\n" + d);
	}
}
