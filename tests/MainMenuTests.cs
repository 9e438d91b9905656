using allalor.screenmanager;
using Xunit;

public class MainMenuTests
{
	[Fact]
	public void TheStartOpensTheMainMenuAndQuitEndsTheApplication()
	{
		TestWorld.Boot();
		MainMenuScreen menu = TestWorld.Screen<MainMenuScreen>(EScreen.MainMenuScreen);
		Assert.NotNull(menu);
		TestWorld.Click(menu, "OnQuitClick");
		GenericPopup popup = TestWorld.Screen<GenericPopup>(EScreen.GenericPopup);
		Assert.Contains("Quit", popup.Header);
		TestWorld.Click(popup, "Btn_Confirm");
		Assert.True(UnityEngine.Application.QuitRequested);
	}
}
