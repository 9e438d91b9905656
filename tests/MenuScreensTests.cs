/*
 * Tests screens reached from the main menu: the local game setup, the resume list, the options
 * language and the shop. Each test boots TestWorld, clicks named buttons and then checks
 * GameManager's current game info or the store data. SaveOld seeds a local save of Ann and Bob.
 * InGame waits for a started game with its HUD, Quit returns from it to the menu, and Resume picks
 * a resume-list entry by button name.
 */
using System.Linq;
using allalor.screenmanager;
using com.zenmerix;
using com.zenmerix.async;
using com.zenmerix.server;
using frima.localization.driver;
using Xunit;
using W = TestWorld;

public class MenuScreensTests
{
	static MainMenuScreen Menu { get { return W.Screen<MainMenuScreen>(EScreen.MainMenuScreen); } }
	/// <summary>
	/// Read anew each time, so it shows whichever game GameManager loaded last.
	/// </summary>
	static CarcGameInfo Info { get { return GameManager.Instance.GameInfo; } }

	/// <summary>A local save "Old" of Ann and Bob.</summary>
	static void SaveOld()
	{
		CarcGameInfo info = new CarcGameInfo("Test");
		info.AddPlayer(new CarcPlayer("Ann", 0, new HumanAgent()));
		info.AddPlayer(new CarcPlayer("Bob", 1, new AIAgent(EAILevel.Easy)));
		// The resume list names this save's button "Save_Old".
		IglooSaveGameManager.Instance.SaveGame("Old", info.CarcGameState.GetSaveGameData(), true);
	}

	static HUDScreen InGame()
	{
		// Waits up to 1000 for a started game with the HUD open, then five frames so the HUD
		// finishes setting up.
		W.Until(() => GameManager.Instance.Game != null && GameManager.Instance.Game.GameStarted && W.Open(EScreen.HUDScreen), 1000);
		W.Frames(5);
		return W.Screen<HUDScreen>(EScreen.HUDScreen);
	}

	static void Quit()
	{
		W.Click(InGame(), "m_QuitBtn");
		W.Until(() => Menu != null, 1000);
	}

	static void Resume(string aButton)
	{
		W.Click(Menu, "OnResumeClick");
		W.Frames(1);
		W.Click(W.Screen<ResumeGameScreen>(EScreen.ResumeGameScreen), aButton);
	}

	[Fact]
	public void ANewLocalGameAfterAResumeHasItsOwnPlayersUpToTheMaximumAndTheBoughtExpansion()
	{
		W.Boot(aBeforeMenu: () => { SaveOld(); IglooSaveGameManager.Instance.DataIAPStore.BuyItem(EGameVersion.Abbot); });
		W.Click(Menu, "OnLocalClick");
		LocalMenuScreen local = W.Screen<LocalMenuScreen>(EScreen.LocalMenuScreen);
		// MAX_PLAYERS add-robot clicks try to fill every seat, and the list is then checked by its
		// last two names.
		for (int i = 0; i < GameManager.MAX_PLAYERS; i++) W.Click(local, "OnAddRobotClick");
		Assert.EndsWith(", Robot 4, Robot 5", local.m_PlayersText.text);
		W.Click(local, "OnBackClick");
		// Resuming and quitting the old save comes before the new game, so the next setup must not
		// carry over Ann, Bob or the robots.
		Resume("Save_Old");
		Quit();
		W.Click(Menu, "OnLocalClick");
		local = W.Screen<LocalMenuScreen>(EScreen.LocalMenuScreen);
		// Lakes was not bought, so its expansion button does not exist.
		Assert.Null(W.Button(local, "Expansion_Lakes"));
		foreach (string click in new[] { "OnAddRobotClick", "OnAddRobotClick", "Expansion_Abbot", "OnPlayClick" }) W.Click(local, click);
		Assert.Equal(3, InGame().GetComponentsInChildren<HUDPlayer>().Length);
		Assert.Equal(new[] { LoginPopup.AccountName, "Robot 1", "Robot 2" }, Info.Players.Select(p => p.Name));
		// TurnPlayed 0 shows a new game and not the resumed save. The account name plus two robots
		// makes the three HUD panels.
		Assert.Equal(0, Info.CarcGameState.TurnPlayed);
		Assert.True(Info.GameVersions.HasFlag((int)EGameVersion.Abbot));
	}

	[Fact]
	public void TheResumeListResumesALocalSaveAndAnOnlineGame()
	{
		ServerGame game = null;
		W.Boot(aBeforeMenu: () =>
		{
			SaveOld();
			Player me = OnlineServer.Current.AddAccount(LoginPopup.AccountName, LoginPopup.AccountPassword);
			game = OnlineServer.Current.AddGame(new GameConfiguration { timeout = 3600 }, GameStatus.in_progress, OnlineServer.Current.AddAccount("Cid", ""), me);
			W.LogIn(LoginPopup.AccountName, LoginPopup.AccountPassword);
		});
		// "2 games" is the local save plus the online game, and it only appears once the login has
		// brought the server list.
		W.Until(() => Menu != null && Menu.m_ResumeBtn.interactable && W.Text(Menu).Contains("2 games"));
		W.Click(Menu, "OnResumeClick");
		W.Frames(1);
		string shown = W.Text(W.Screen<ResumeGameScreen>(EScreen.ResumeGameScreen));
		Assert.Contains("Ann, Bob", shown);
		Assert.Contains("Cid's game", shown);
		// Online entries are named "Game_" plus the server game id, and local saves "Save_" plus
		// the save name.
		W.Click(W.Screen<ResumeGameScreen>(EScreen.ResumeGameScreen), "Game_" + game.Id);
		InGame();
		Assert.True(Info.IsOnline);
		Assert.Equal(new[] { "Cid", LoginPopup.AccountName }, Info.Players.Select(p => p.Name));
		Quit();
		Resume("Save_Old");
		InGame();
		Assert.False(Info.IsOnline);
		Assert.Equal(new[] { "Ann", "Bob" }, Info.Players.Select(p => p.Name));
	}

	[Fact]
	public void AnOptionsLanguageShowsInTheMenu()
	{
		W.Boot();
		W.Click(Menu, "OnOptionClick");
		try
		{
			W.Click(W.Screen<OptionMenu>(EScreen.OptionMenu), "Language_fr");
			W.Click(W.Screen<OptionMenu>(EScreen.OptionMenu), "OnBackClick");
			W.Frames(2);
			Assert.Equal("Non connecté", Menu.m_PlayerConnectedCount.m_Text.text);
		}
		finally
		{
			// Restores English so later tests that compare English texts still pass.
			LocalizationDriver.Current.SetLanguage("en");
		}
	}

	[Fact]
	public void BuyFromTheShopUnlocksOnlyWhatTheStorePaid()
	{
		W.Boot();
		W.Click(Menu, "OnShopClick");
		W.Click(W.Screen<ShopScreen>(EScreen.ShopScreen), "Product_Abbot");
		StoreProductScreen product = W.Screen<StoreProductScreen>(EScreen.StoreProductScreen);
		Assert.Equal("Expansion 1", product.m_TitleText.text);
		W.Click(product, "OnBuyClick");
		GenericPopup popup = W.Screen<GenericPopup>(EScreen.GenericPopup);
		// The store has not approved Abbot yet, so the buy fails and nothing unlocks. After
		// Approve the same click adds it.
		Assert.Equal("Expansion 1 could not be downloaded. Please try again later.", popup.Content);
		Assert.False(IglooSaveGameManager.Instance.DataIAPStore.IsBuy(EGameVersion.Abbot));
		W.Click(popup, "Btn_Ok");
		AppStore.Approve("Abbot");
		W.Click(product, "OnBuyClick");
		Assert.Contains("has been added", W.Screen<GenericPopup>(EScreen.GenericPopup).Content);
		Assert.True(IglooSaveGameManager.Instance.DataIAPStore.IsBuy(EGameVersion.Abbot));
		W.Click(product, "OnBackClick");
		Assert.True(W.Open(EScreen.ShopScreen));
	}
}
