using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartOpensTheMainMenuAndSavesNewProgress()
	{
		TestGame.Start();
		MenuCanvas menu = TestGame.Find<MenuCanvas>();
		Assert.True(menu.mainMenuPanel.activeInHierarchy);
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(TestGame.saveFolder, "Save", "playerProgress")));
	}
}
