using Xunit;

public class MainMenuTests
{
	[Fact]
	public void MenuShowsItsButtonsOverTheGeneratedMap()
	{
		using var game = new GameProcess();
		game.Do("frames 90");
		foreach (string button in new[] { "NewGameBtn.png", "PlayTutBtn.png", "OptionsBtn.png", "HelpBtn.png", "AchiBtn2.png", "LeaderBBtn.png" })
			Assert.True(game.Shows(button), button);
		Assert.False(game.Shows("ContinueBtn.png"));
		Assert.True(game.Shows("world tile Plains"));
		Assert.True(game.Shows("world city"));
		Assert.Equal(0, game.Quit());
	}
}
