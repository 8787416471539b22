/*
 * Starts the host fresh or over kept saves and checks the first screens: the main menu with a new
 * save file, progress and achievements surviving a restart, the splash sequence built from PNG
 * headers written to a temporary folder, and the low-memory notice.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartOpensTheMainMenuAndSavesNewProgress()
	{
		TestGame.Start();
		MenuCanvas menu = TestGame.Find<MenuCanvas>();
		Assert.True(menu.mainMenuPanel.activeInHierarchy);
		// The new progress must already be written under Save/playerProgress in the save folder.
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(TestGame.saveFolder, "Save", "playerProgress")));
	}

	[Fact]
	public void SecondStartFindsTheSavedProgress()
	{
		TestGame.Start();
		// One key is spent on segment 2 of stage 1, so after the restart 49 keys, the segment and
		// its achievement must all come back.
		TestGame.Run("button CheatGiveKeysButton", "button PlayButton", "frames 120", "button Stage1Button", "frames 120",
			"button UnlockSegment2Button");
		TestGame.Start(keepSaves: true);
		PlayerProgress progress = TestGame.Find<ApplicationModel>().GetPlayerProgress();
		Assert.True(progress.IsSegmentUnlocked(1, 2));
		Assert.Equal(49, progress.GetKeysCount());
		Assert.True(TestGame.Find<ApplicationModel>().IsAchievementUnlocked(Achievements.AchievementType.UNLOCK_VILLAGE_SEGMENT_2));
	}

	[Fact]
	public void SplashImagesFadeInAndOutBeforeTheMenu()
	{
		// A unique temporary folder holds the two splash images before the host starts over it.
		TestGame.saveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(TestGame.saveFolder, "branding"));
		WritePng(Path.Combine(TestGame.saveFolder, "branding", "splash1.png"), 64, 32);
		WritePng(Path.Combine(TestGame.saveFolder, "branding", "splash2.png"), 40, 40);
		TestGame.Start(keepSaves: true);
		// 1 s fade in, 2 s shown, 1 s fade out per splash; 120 frames in, the first is fully shown.
		Image splash = TestGame.Find<LoadingScene>().splash;
		Assert.Equal(64, splash.material.mainTexture.width);
		Assert.Equal(1f, splash.color.a);
		// Ninety frames later the first splash is half faded, compared to two decimal places.
		TestGame.Run("frames 90");
		Assert.Equal(0.5f, splash.color.a, 2);
		TestGame.Run("frames 60");
		// Sixty more frames bring the second splash (width 40), and the menu is still absent until
		// the loading scene is gone.
		Assert.Equal(40, splash.material.mainTexture.width);
		Assert.Null(TestGame.Find<MenuCanvas>());
		TestGame.Run("frames 330");
		Assert.Null(TestGame.Find<LoadingScene>());
		Assert.True(TestGame.Find<MenuCanvas>().mainMenuPanel.activeInHierarchy);
	}

	[Fact]
	public void LowMemoryShowsTheNotice()
	{
		TestGame.Start();
		// The notice is drawn only after the "lowmemory" command.
		Assert.DoesNotContain("Low memory.", GUILayout.frameLabels);
		TestGame.Run("lowmemory");
		Assert.Contains("Low memory.", GUILayout.frameLabels);
	}

	/// <summary>
	/// The header of a PNG (signature and IHDR), which is all the loading scene reads.
	/// </summary>
	private static void WritePng(string path, int width, int height)
	{
		// The bytes after the copied prefix stay zero except width and height: bytes 18–19 hold
		// the width big-endian and 22–23 the height, so 64 becomes 0 and 64, and sizes above 65535
		// lose their upper bits.
		byte[] data = new byte[33];
		new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 }.CopyTo(data, 0);
		data[18] = (byte)(width >> 8);
		data[19] = (byte)width;
		data[22] = (byte)(height >> 8);
		data[23] = (byte)height;
		File.WriteAllBytes(path, data);
	}
}
