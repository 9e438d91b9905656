/*
 * Tests the main menu in a booted TestWorld, used under the alias W. Each test calls W.Boot, which
 * can seed local saves, accounts or server games in its aBeforeMenu callback before the menu
 * shows. The test then clicks buttons by handler name and asserts on open screens, label texts,
 * popups, the profile file and OnlineServer state. Menu and Popup look up the live screen on every
 * read. Rate and Profile check the rate-us rules, and Shown and Buttons check the GenericPopup
 * forms.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using allalor.screenmanager;
using com.zenmerix;
using com.zenmerix.async;
using com.zenmerix.server;
using UnityEngine;
using UnityEngine.Host;
using Xunit;
using W = TestWorld;

public class MainMenuTests
{
	/// <summary>
	/// Looked up again on each read, so after the screen closes it can be null, which the Menu !=
	/// null waits and the Assert.Null(Popup) checks rely on.
	/// </summary>
	static MainMenuScreen Menu { get { return W.Screen<MainMenuScreen>(EScreen.MainMenuScreen); } }
	static GenericPopup Popup { get { return W.Screen<GenericPopup>(EScreen.GenericPopup); } }
	/// <summary>
	/// Reads the text the localized label actually shows, so asserts compare translated strings and
	/// not keys.
	/// </summary>
	static string Label(AutoLocalizationTMP aLabel) { return aLabel.m_Text.text; }

	/// <summary>
	/// The menu counts this one local save as a game in progress, which enables Resume.
	/// </summary>
	static void Save() { IglooSaveGameManager.Instance.SaveGame("Save", "{}", true); }

	/// <summary>
	/// Registers the login popup's default credentials on the server, so a later LogIn or login
	/// click with them can succeed.
	/// </summary>
	static Player Me() { return OnlineServer.Current.AddAccount(LoginPopup.AccountName, LoginPopup.AccountPassword); }

	static void LogIn()
	{
		// Needs the account from Me() to exist first, as every caller arranges.
		W.LogIn(LoginPopup.AccountName, LoginPopup.AccountPassword);
	}

	static void ClickLogin()
	{
		W.Click(W.Screen<LoginPopup>(EScreen.LoginPopup), "m_LoginBtn");
		// Two frames let the login click take effect before the caller asserts on screens or on
		// the signed-in flag.
		W.Frames(2);
	}

	[Fact]
	public void OpeningTheMenuCleansTheScreensPlaysMusicAndDisablesResume()
	{
		// The option menu is attached before the menu opens so the test can show that opening the
		// menu closes it while the background stays.
		W.Boot(aBeforeMenu: () => ScreenManager.Instance.AttachScreen(EScreen.OptionMenu));
		Assert.True(W.Open(EScreen.BackGround));
		Assert.False(W.Open(EScreen.OptionMenu));
		Assert.Equal("MenuMusic", SoundManager.Instance.m_MusicSource.clip.name);
		Assert.True(SoundManager.Instance.m_MusicSource.isPlaying);
		Assert.False(Menu.m_ResumeBtn.interactable);
		// With no save and no login, Resume is disabled and its count label is empty.
		Assert.Equal(string.Empty, Label(Menu.m_ResumeGameCount));
		Assert.Equal("Not connected", Label(Menu.m_PlayerConnectedCount));
	}

	[Fact]
	public void OneLocalSaveEnablesResumeWithTheSingularText()
	{
		W.Boot(aBeforeMenu: Save);
		Assert.True(Menu.m_ResumeBtn.interactable);
		Assert.Equal("1 game in progress", Label(Menu.m_ResumeGameCount));
	}

	[Fact]
	public void LoggedInTheGameListCountsOnlineGamesShowsMyTurnAndForfeitsTimedOutGames()
	{
		// m_IsFirstDisplay is a private static, so it keeps its value across tests in one process.
		// It is set back to true here because with it set, a logged-in first display goes straight
		// to the resume list, which the next steps wait for.
		typeof(MainMenuScreen).GetField("m_IsFirstDisplay", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
		ServerGame mine = null, late = null;
		Player me = null, bob = null;
		W.Boot(aBeforeMenu: () =>
		{
			Save();
			me = Me();
			bob = OnlineServer.Current.AddAccount("bob", "");
			OnlineServer.Current.AccountOf(bob).Online = true;
			// mine gets a one-hour timeout with me seated first. late has timeout 0 with bob
			// first, and the asserts below expect me to be recorded as its forfeiter while mine
			// has none.
			mine = OnlineServer.Current.AddGame(new GameConfiguration { timeout = 3600 }, GameStatus.in_progress, me, bob);
			late = OnlineServer.Current.AddGame(new GameConfiguration { timeout = 0 }, GameStatus.in_progress, bob, me);
			LogIn();
		});
		W.Until(() => W.Open(EScreen.ResumeGameScreen));
		Assert.False(W.Open(EScreen.MainMenuScreen));
		Assert.Contains(me.id, late.Status.forfeiters);
		Assert.Empty(mine.Status.forfeiters);
		OnlineServer.Current.AccountOf(bob).Online = false;
		W.Click(W.Screen<BaseScreen>(EScreen.ResumeGameScreen), "OnBackClick");
		// Waits for the menu to come back and show its notification, then gives two more frames
		// for the counters to be written.
		W.Until(() => Menu != null && Menu.m_Notification.activeSelf);
		W.Frames(2);
		Assert.False(W.Open(EScreen.ResumeGameScreen));
		Assert.True(Menu.m_ResumeBtn.interactable);
		Assert.Equal("2 games in progress", Label(Menu.m_ResumeGameCount));
		Assert.Equal("1 player online", Label(Menu.m_PlayerConnectedCount));
	}

	[Fact]
	public void MenuButtonsOpenTheirScreens()
	{
		// Each pair is a menu handler and the screen it must open in place of the menu. Booting
		// with a save on every pass starts from a fresh menu with Resume enabled.
		foreach (var (click, screen) in new[] { ("OnResumeClick", EScreen.ResumeGameScreen), ("OnLocalClick", EScreen.LocalMenuScreen), ("OnOptionClick", EScreen.OptionMenu), ("OnShopClick", EScreen.ShopScreen) })
		{
			W.Boot(aBeforeMenu: Save);
			W.Click(Menu, click);
			Assert.False(W.Open(EScreen.MainMenuScreen));
			Assert.True(W.Open(screen));
		}
		W.Boot();
		W.Click(Menu, "OnDOWClick");
		// Unlike the four buttons above, this one opens its screen on top of the menu and leaves
		// the menu open.
		Assert.True(W.Open(EScreen.DOWScreen) && W.Open(EScreen.MainMenuScreen));
	}

	[Fact]
	public void ShopWithoutConnectionShowsThePopupAndUnlocksInputsWhenItCloses()
	{
		W.Boot();
		W.Online = false;
		// The click has to wait until the connection manager itself reports the loss, or Shop
		// would still see a connection.
		W.Until(() => !ConnectionManager.Instance.Connected, 100, 0.5f);
		W.Click(Menu, "OnShopClick");
		Assert.Contains("No internet connection", Popup.Content);
		Assert.False(W.Open(EScreen.ShopScreen));
		// While the no-connection popup is up, menu clicks are ignored. After Ok closes it, the
		// same click opens the local menu.
		W.Click(Menu, "OnLocalClick");
		Assert.False(W.Open(EScreen.LocalMenuScreen));
		W.Click(Popup, "Btn_Ok");
		Assert.Null(Popup);
		W.Click(Menu, "OnLocalClick");
		Assert.True(W.Open(EScreen.LocalMenuScreen));
	}

	[Fact]
	public void OnlineChatAndProfileLogInAndOpenTheirScreens()
	{
		foreach (string click in new[] { "OnOnlineClick", "OnChatClick", "OnProfileClick" })
		{
			// Me returns a Player, so it is wrapped in a lambda for the callback, which returns
			// nothing.
			W.Boot(aBeforeMenu: () => Me());
			W.Click(Menu, click);
			// One frame lets the login popup open before ClickLogin presses its button.
			W.Frames(1);
			ClickLogin();
			Assert.False(W.Open(EScreen.MainMenuScreen));
			Assert.True(NordadexManager.Instance.UserConnected);
			if (click == "OnOnlineClick") Assert.True(W.Open(EScreen.OnlineMenu));
			if (click == "OnChatClick") Assert.True(W.Screen<MatchmakingLobbyScreen>(EScreen.ChatMenu).IsChat);
			if (click == "OnProfileClick") Assert.True(W.Open(EScreen.StatisticPanel));
		}
	}

	[Fact]
	public void OutdatedVersionShowsTheUpdatePopupAndLoginFailureKeepsTheMenu()
	{
		foreach (string click in new[] { "OnOnlineClick", "OnChatClick" })
		{
			W.Boot(aBeforeMenu: () => Me());
			// A required client version above the local one makes Online and Chat show the update
			// popup instead of the login popup. Menu input stays usable afterwards.
			OnlineServer.Current.ClientVersion = "99.0";
			W.Click(Menu, click);
			W.Frames(1);
			Assert.Contains("new version", Popup.Content);
			Assert.False(W.Open(EScreen.LoginPopup));
			W.Click(Menu, "OnLocalClick");
			Assert.True(W.Open(EScreen.LocalMenuScreen));
		}
		W.Boot(aBeforeMenu: () => Me());
		// With the server unreachable the login popup still opens and locks the menu. The failed
		// login then leaves the user signed out and unlocks the menu again.
		OnlineServer.Current.Reachable = false;
		W.Click(Menu, "OnOnlineClick");
		W.Frames(1);
		W.Click(Menu, "OnLocalClick");
		Assert.False(W.Open(EScreen.LocalMenuScreen));
		ClickLogin();
		Assert.False(NordadexManager.Instance.UserConnected);
		Assert.False(W.Open(EScreen.OnlineMenu));
		W.Click(Menu, "OnLocalClick");
		Assert.True(W.Open(EScreen.LocalMenuScreen));
	}

	[Fact]
	public void QuitNoKeepsTheMenuAndYesSignsOutAndQuits()
	{
		Player me = null;
		W.Boot(aBeforeMenu: () => { me = Me(); LogIn(); });
		W.Click(Menu, "OnQuitClick");
		Assert.Equal("Quit", Popup.Header);
		Assert.Equal("Do you really want to quit?", Popup.Content);
		// Cancel keeps the menu and requests no quit. Confirm then requests the quit and signs the
		// account out on the server.
		W.Click(Popup, "Btn_Cancel");
		Assert.NotNull(Menu);
		Assert.False(Application.QuitRequested);
		W.Click(Menu, "OnQuitClick");
		W.Click(Popup, "Btn_Confirm");
		Assert.True(Application.QuitRequested);
		Assert.False(NordadexManager.Instance.UserConnected);
		Assert.False(OnlineServer.Current.AccountOf(me).Online);
	}

	[Fact]
	public void TheTutorialOfferSurvivesTheCleanUpAndIsMadeOnce()
	{
		// aFtue with a won last game: after three frames the tutorial offer is still up despite
		// the menu's clean-up on opening, and no rate-us dialog is made.
		W.Boot(aFtue: true, aBeforeMenu: () => IglooSaveGameManager.Instance.DataProfile.m_IsLastGameWon = true);
		W.Frames(3);
		Assert.Contains("tutorial", Popup.Content);
		Assert.Null(MobileNativeRateUs.Current);
		W.Click(Popup, "Btn_Cancel");
		W.Frames(1);
		Assert.Contains("at any time", Popup.Content);
		// Reloading the menu scene without a new Boot brings the menu back with no offer. A fresh
		// Boot with aFtue makes the offer again, and Confirm starts the tutorial.
		Engine.Reset();
		SceneLayouts.BuildBoot();
		GameSceneManager.Instance.ChangeSceneWithoutTransition(EScene.MenuScene);
		W.Frames(5);
		Assert.NotNull(Menu);
		Assert.Null(Popup);
		W.Boot(aFtue: true);
		W.Click(Popup, "Btn_Confirm");
		Assert.True(TutorialManager.Instance.IsRunning);
		Assert.False(W.Open(EScreen.MainMenuScreen));
	}

	/// <summary>
	/// Seeds the profile and reboots, returning the rate-us dialog or null. m_GamePlayed is 30 and
	/// the last-shown count is 30 - aGamesSince, so aGamesSince games have passed. For example
	/// aGamesSince 19 stores 11.
	/// </summary>
	static MobileNativeRateUs Rate(bool aWon, bool aLater, int aGamesSince, int aDaysSince)
	{
		W.Boot(aBeforeMenu: () =>
		{
			ProfileData p = IglooSaveGameManager.Instance.DataProfile;
			p.m_IsLastGameWon = aWon;
			p.m_ShouldRatePopupBeShownLater = aLater;
			p.m_GamePlayed = 30;
			p.m_NbGamesPlayedLastTimeRatePopupShown = 30 - aGamesSince;
			// ToBinary stores the DateTime as a long, which is the form the profile field holds.
			p.m_LastTimeRatePopupDisplayed = DateTime.Now.AddDays(-aDaysSince).ToBinary();
		});
		return MobileNativeRateUs.Current;
	}

	[Fact]
	public void RateMyAppFollowsTheProfileRulesAndSavesTheAnswer()
	{
		// Cases: lost with no later flag gives no dialog. Won with the later flag after 19 games
		// and 1 day gives none. Lost with the later flag after 2 days gives one, and won with the
		// later flag after 20 games and 1 day gives one.
		Assert.Null(Rate(false, false, 50, 50));
		Assert.Null(Rate(true, true, 19, 1));
		Assert.NotNull(Rate(false, true, 0, 2));
		Assert.NotNull(Rate(true, true, 20, 1));
		// Each answer is saved to Profile.json. RATED clears m_ShouldRatePopupBeShown, LATER sets
		// the later flag, and DECLINED leaves m_ShouldRatePopupBeShown true.
		Rate(true, false, 0, 0).Answer(MNDialogResult.RATED);
		Assert.Contains("\"m_ShouldRatePopupBeShown\": false", Profile());
		Rate(true, false, 0, 0).Answer(MNDialogResult.LATER);
		Assert.Contains("\"m_ShouldRatePopupBeShownLater\": true", Profile());
		Rate(true, false, 0, 0).Answer(MNDialogResult.DECLINED);
		Assert.Contains("\"m_ShouldRatePopupBeShown\": true", Profile());
	}

	static string Profile() { return File.ReadAllText(Path.Combine(Application.persistentDataPath, "Profile.json")); }

	static GenericPopup Shown(Func<GenericPopup> aShow)
	{
		// The frame after Show lets the popup update before callers read its texts and buttons.
		GenericPopup popup = aShow();
		W.Frames(1);
		return popup;
	}

	static string Buttons(GenericPopup aPopup)
	{
		// Lists the active buttons in the fixed order Ok, Close, Cancel, Confirm as name=label
		// joined by commas, so "" means none. For example, OkCancel gives
		// "Btn_Cancel=Cancel,Btn_Confirm=OK".
		return string.Join(",", new[] { aPopup.Btn_Ok, aPopup.Btn_Close, aPopup.Btn_Cancel, aPopup.Btn_Confirm }.Where(b => b.gameObject.activeSelf).Select(b => b.name + "=" + b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
	}

	[Fact]
	public void PopupFormsShowTheirTextsAndButtons()
	{
		W.Boot();
		// "Ann" fills the content key's argument, and OkCancel uses the Cancel and Confirm
		// buttons, with Confirm labelled OK.
		GenericPopup p = Shown(() => GenericPopup.Show("CARC_UI_GAME_NAME_DEFAULT", "Ann", ELocalizationSection.UI_HUD, "CARC_ERROR_GENERIC_ERROR_TITLE", ELocalizationSection.Error_msg, GenericPopup.EPopupButtons.OkCancel));
		Assert.Equal("Ann's game", p.Content);
		Assert.Equal("Error", p.Header);
		Assert.Equal("Btn_Cancel=Cancel,Btn_Confirm=OK", Buttons(p));
		// With no title the header is empty. The default buttons are Ok and Close, and Close's
		// text is its own object name. A title (next line) does not change them.
		p = Shown(() => GenericPopup.Show("CARC_UI_MAIN_MENU_POPUP_QUIT_MESSAGE", ELocalizationSection.UI_HUD));
		Assert.Equal("", p.Header);
		Assert.Equal("Btn_Ok=OK,Btn_Close=Btn_Close", Buttons(p));
		Assert.Equal("Btn_Ok=OK,Btn_Close=Btn_Close", Buttons(Shown(() => GenericPopup.Show("x", ELocalizationSection.UI_HUD, "CARC_UI_MAIN_MENU_POPUP_QUIT_TITLE", ELocalizationSection.UI_HUD))));
		Assert.Equal("Btn_Ok=OK", Buttons(Shown(() => GenericPopup.Show("x", ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.Ok))));
		Assert.Equal("Btn_Cancel=No,Btn_Confirm=Yes", Buttons(Shown(() => GenericPopup.Show("x", ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.YesNo))));
		Assert.Equal("Btn_Ok=Yes", Buttons(Shown(() => GenericPopup.Show("x", ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.Yes))));
		Assert.Equal("Btn_Cancel=Cancel,Btn_Confirm=Delete", Buttons(Shown(() => GenericPopup.Show("x", ELocalizationSection.UI_HUD, "", ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.DeleteCancel))));
		Assert.Equal("", Buttons(Shown(() => GenericPopup.Show("x", ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.None))));
	}

	[Fact]
	public void PopupClicksCallBackCloseAndRenumberTheOthers()
	{
		W.Boot();
		string got = "";
		Action<GenericPopup.EPopupResult> cb = r => got += r + ";";
		// a uses the default buttons, b OkCancel and c Ok. They get canvas orders 0, 1 and 2 in
		// show order, and one frame after b closes, c moves down to 1.
		GenericPopup a = Shown(() => GenericPopup.Show("x", ELocalizationSection.UI_HUD, cb));
		GenericPopup b = Shown(() => GenericPopup.Show("x", ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.OkCancel, cb));
		GenericPopup c = Shown(() => GenericPopup.Show("x", ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.Ok, cb));
		Assert.Equal(new[] { 0, 1, 2 }, new[] { a, b, c }.Select(p => p.m_Canvas.sortingOrder));
		b.Dismiss();
		W.Frames(1);
		Assert.Equal(new[] { 0, 1 }, new[] { a, c }.Select(p => p.m_Canvas.sortingOrder));
		a.Dismiss();
		W.Click(c, "Btn_Ok");
		// Dismissing b reports Cancel, dismissing a reports Close, and clicking c's Ok reports Ok,
		// so the result a dismissal sends depends on the popup's buttons.
		Assert.Equal("Cancel;Close;Ok;", got);
		Assert.Null(Popup);
	}
}
