/*
 * Tests online play: the game list and its filter, lobby slots, resuming server games,
 * invitations, lost connections, and moves and clocks during a match. Boot creates the accounts
 * Me, Ann and Bob and may log in through DOWManager. Open adds waiting games and Match starts a
 * three-player match by rejoining it. Extra ServerConnection clients play the other accounts.
 * Tests move time forward with TestWorld frames and assert on the screens and on the server's game
 * status.
 */
using System.Collections.Generic;
using System.Linq;
using allalor.screenmanager;
using com.zenmerix;
using com.zenmerix.async;
using com.zenmerix.server;
using Newtonsoft.Json;
using NordadexDigital.PlayReal.Plugin.Network;
using UnityEngine;
using Xunit;

public partial class OnlineTests
{
	static OnlineServer S { get { return OnlineServer.Current; } }
	static DOWManager Dow { get { return NordadexManager.Instance.DowManager; } }
	static GameManager GM { get { return GameManager.Instance; } }
	/// <summary>
	/// Static and reassigned by every Boot, so each test must call Boot before using them.
	/// </summary>
	static Player Me, Ann, Bob;

	static void Boot(bool aLogin = true)
	{
		TestWorld.Boot();
		Me = S.AddAccount(LoginPopup.AccountName, LoginPopup.AccountPassword);
		Ann = S.AddAccount("Ann", "a");
		Bob = S.AddAccount("Bob", "b");
		bool ok = !aLogin;
		// ok starts true when no login is asked, so the wait ends at once. Otherwise only a
		// successful login callback sets it true.
		if (aLogin) Dow.Login(LoginPopup.AccountName, LoginPopup.AccountPassword, r => ok = r);
		TestWorld.Until(() => ok);
		TestWorld.Frames(10);
	}

	static GameConfiguration Conf(int aMax = 2, bool aBot = false, bool aRanked = false, int aKarma = 0, int aExp = 1, bool aPrivate = false)
	{
		// "{0}" is filled with the host's name, as "Ann's game" in the list shows, and the 3600
		// timeout is listed as "1h". aExp 3 includes Abbot and the default 1 does not.
		return new GameConfiguration { name = "{0}'s game", max_players = aMax, game_mode = aBot ? GameConfiguration.GameMode.ROBOT_HOTSWAP : GameConfiguration.GameMode.NORMAL, ranked = aRanked, min_karma = aKarma, expansions = aExp, is_private = aPrivate, timeout = 3600 };
	}

	static ServerGame Open(GameConfiguration aConf, params Player[] aPlayers) { return S.AddGame(aConf, GameStatus.waiting_for_players, aPlayers); }
	static bool Is(EScreen aScreen) { return TestWorld.Open(aScreen); }
	/// <summary>
	/// Returns "" when no popup is open, so Contains checks fail instead of throwing.
	/// </summary>
	static string Popup() { return Is(EScreen.GenericPopup) ? TestWorld.Text(TestWorld.Screen<GenericPopup>(EScreen.GenericPopup)) : ""; }
	static void Ok() { TestWorld.Frames(1); TestWorld.Click(TestWorld.Screen<GenericPopup>(EScreen.GenericPopup), "Btn_Ok"); }
	/// <summary>
	/// First throws when the list has no entry for the game.
	/// </summary>
	static GameListGame Entry(GameListScreen aList, ServerGame aGame) { return aList.Entries.First(e => e.GameDetail.game_id == aGame.Id); }

	static GameListScreen OpenList()
	{
		TestWorld.Click(TestWorld.Screen<MainMenuScreen>(EScreen.MainMenuScreen), "OnOnlineClick");
		TestWorld.Until(() => Is(EScreen.LoginPopup));
		TestWorld.Click(TestWorld.Screen<LoginPopup>(EScreen.LoginPopup), "m_LoginBtn");
		TestWorld.Until(() => Is(EScreen.OnlineMenu));
		TestWorld.Click(TestWorld.Screen<BaseScreen>(EScreen.OnlineMenu), "OnGameListClick");
		TestWorld.Frames(2);
		return TestWorld.Screen<GameListScreen>(EScreen.GameListScreen);
	}

	static GameFilterScreen Filter(GameListScreen aList, params string[] aClicks)
	{
		TestWorld.Click(aList, "m_FilterBtn");
		GameFilterScreen filter = TestWorld.Screen<GameFilterScreen>(EScreen.GameFilterScreen);
		foreach (string click in aClicks) TestWorld.Click(filter, click);
		return filter;
	}

	/// <summary>A started online match of me, Ann and Bob, seated by the rejoin; aMeFirst puts me in the first seat, else Ann.</summary>
	static ServerGame Match(bool aMeFirst = true)
	{
		// Seat order is me or Ann first, then the other, then Bob. The match options come from the
		// server configuration before the rejoin and load.
		ServerGame game = S.AddGame(Conf(), GameStatus.in_progress, aMeFirst ? Me : Ann, aMeFirst ? Ann : Me, Bob);
		CarcGameInfo info = GM.GameInfo;
		info.IsOnline = true;
		info.SetOption(info.ExtractGameData(game.Details.configuration).GameOptions);
		Dow.RejoinGame(game.Status);
		GM.LoadGame();
		TestWorld.Until(() => GM.Game != null && GM.Game.GameStarted);
		return game;
	}

	[Fact]
	public void TheFilterScreenEditsTheFilterAndTheListShowsOnlyTheGamesThatMatch()
	{
		Boot(false);
		// Karma 50 meets the 40 minimum of the filtered games.
		Me.karma = 50;
		ServerGame plain = Open(Conf(), Ann);
		ServerGame wanted = Open(Conf(3, true, true, 40, 3), Ann);
		ServerGame noAbbot = Open(Conf(3, true, true, 40), Ann);
		GameListScreen list = OpenList();
		// Two max-player clicks give 3, and two karma clicks give 40. Bot and ranked become Yes
		// and Abbot is selected, so only wanted matches, since plain has 2 seats and noAbbot lacks
		// Abbot.
		GameFilterScreen filter = Filter(list, "OnMaxPlayerClick", "OnMaxPlayerClick", "OnBotHotSwapClick", "OnRankedGameClick", "OnMinimumKarmaClick", "OnMinimumKarmaClick", "Expansion_Abbot");
		Assert.Contains("\n3\nYes\nYes\n40\n", TestWorld.Text(filter));
		TestWorld.Click(filter, "OnDoneClick");
		Assert.False(Is(EScreen.GameFilterScreen));
		Assert.False(Entry(list, plain).gameObject.activeSelf);
		Assert.False(Entry(list, noAbbot).gameObject.activeSelf);
		Assert.True(Entry(list, wanted).gameObject.activeSelf);
	}

	[Fact]
	public void FilterClicksCycleAndBackResetAndBuyKeepWhatTheyShould()
	{
		Boot(false);
		Me.karma = 50;
		GameListScreen list = OpenList();
		// Karma clicks cycle: two give 40 and a third gives 0. Max players shows 2 after one click
		// and Any after five.
		GameFilterScreen filter = Filter(list, "OnMaxPlayerClick", "OnMinimumKarmaClick", "OnMinimumKarmaClick", "OnMinimumKarmaClick");
		Assert.Equal("2", filter.m_MaxPlayerCountText.text);
		Assert.Equal("0", filter.m_KarmaLevelText.text);
		foreach (string click in new[] { "OnMaxPlayerClick", "OnMaxPlayerClick", "OnMaxPlayerClick", "OnMaxPlayerClick", "OnRankedGameClick", "OnRankedGameClick" }) TestWorld.Click(filter, click);
		Assert.Equal("Any", filter.m_MaxPlayerCountText.text);
		Assert.Equal("No", filter.m_RankedGameText.text);
		// Back drops the edits, so the ranked setting reads Any again when reopened.
		TestWorld.Click(filter, "OnBackClick");
		filter = Filter(list, "OnBotHotSwapClick", "Expansion_Lakes");
		Assert.Equal("Any", filter.m_RankedGameText.text);
		TestWorld.Click(filter, "OnResetAllFilterClick");
		Assert.Equal("Any", filter.m_RobotHotSwapText.text);
		Assert.DoesNotContain(filter.ExpansionScripts, s => s.Selected);
		TestWorld.Click(filter, "OnBotHotSwapClick");
		TestWorld.Click(filter, "Expansion_Abbot");
		TestWorld.Click(filter, "OnBuyOverrideClick");
		Assert.False(Is(EScreen.GameFilterScreen));
		object[] infos = (object[])TestWorld.Screen<BaseScreen>(EScreen.StoreProductScreen).Infos;
		Assert.Equal(EGameVersion.Abbot, infos[0]);
		// The store screen receives the version first and then an array whose second item is the
		// filter, which Back hands back to the list.
		GameFilter kept = (GameFilter)((object[])infos[1])[1];
		Assert.Equal(1, kept.m_RobotHotSwap);
		Assert.True(kept.m_GameExpansion.HasFlag((int)EGameVersion.Abbot));
		TestWorld.Click(TestWorld.Screen<BaseScreen>(EScreen.StoreProductScreen), "OnBackClick");
		Assert.Equal("Yes", Filter(list).m_RobotHotSwapText.text);
	}

	[Fact]
	public void AGameListEntryShowsItsGameAndJoinOpensTheWaitingRoom()
	{
		Boot(false);
		// Ann is a friend, so the friend marker takes its active color.
		S.AddFriends(Me, Ann);
		ServerGame game = Open(Conf(aBot: true), Ann);
		GameListScreen list = OpenList();
		GameListGame entry = Entry(list, game);
		// The entry text runs join button name, game name, players 1 of 2, timeout, stat button
		// name.
		Assert.Equal(string.Format("OnJoinClick_{0}\nAnn's game\n1/2\n1h\nOnShowStatClick_{0}", game.Id), TestWorld.Text(entry));
		Assert.Equal(GM.m_RobotSwapActiveColor, entry.m_RobotHotSwapImage.color);
		Assert.Equal(GM.m_FriendPresentActiveColor, entry.m_FriendPresentImage.color);
		TestWorld.Click(entry, "OnJoinClick_" + game.Id);
		TestWorld.Frames(1);
		Assert.True(Is(EScreen.WaitingRoomScreen));
		Assert.False(Is(EScreen.GameListScreen));
		Assert.Contains(Me, game.Status.players);
	}

	[Fact]
	public void JoinFollowsCanJoinAndTheConnectionAndADenialUnlocksTheList()
	{
		Boot(false);
		ServerGame ranked = Open(Conf(aRanked: true), Ann);
		ServerGame karma = Open(Conf(aKarma: 30), Ann);
		ServerGame full = Open(Conf(), Ann);
		full.DenyJoin = LobbyJoinDeniedRequest.JoinError.LobbyFull;
		GameListScreen list = OpenList();
		// A new account cannot join a ranked game or one needing karma 30, and each tooltip gives
		// the reason.
		Assert.False(Entry(list, ranked).m_JoinBtn.interactable);
		TestWorld.Click(Entry(list, ranked), "OnTooltipClick_" + ranked.Id);
		Assert.Contains("at least 20 games", TestWorld.Text(TestWorld.Screen<TooltipScreen>(EScreen.TooltipScreen)));
		TestWorld.Click(Entry(list, karma), "OnTooltipClick_" + karma.Id);
		Assert.Contains("karma or ranking", TestWorld.Text(TestWorld.Screen<TooltipScreen>(EScreen.TooltipScreen)));
		GameListGame entry = Entry(list, full);
		TestWorld.Click(entry, "OnShowStatClick_" + full.Id);
		Assert.True(entry.m_ArrowToolTip.GetBool("IsOpen"));
		TestWorld.Click(entry, "OnShowStatClick_" + full.Id);
		Assert.False(entry.m_ArrowToolTip.GetBool("IsOpen"));
		TestWorld.Click(entry, "OnJoinClick_" + full.Id);
		TestWorld.Frames(1);
		Assert.Contains("cannot be joined", Popup());
		// A LobbyFull denial shows the popup and unlocks the filter and the join button.
		Assert.True(list.m_FilterBtn.interactable);
		Assert.True(entry.m_JoinBtn.interactable);
		S.Reachable = false;
		S.DisconnectAll();
		TestWorld.Frames(2);
		Assert.False(entry.m_JoinBtn.interactable);
	}

	static string Slot(MatchmakingLobbyPlayer aSlot)
	{
		// "name color avatar id", with "waiting" when the name is hidden.
		return (aSlot.m_NameText.gameObject.activeSelf ? aSlot.m_NameText.text : "waiting") + " " + aSlot.m_MeepleImg.color + " " + aSlot.GetComponentInChildren<PlayerAvatar>(true).WWWId;
	}

	[Fact]
	public void ALobbySlotShowsItsPlayerOrWaitsAndResetClearsIt()
	{
		Boot();
		MatchmakingLobbyScreen lobby = (MatchmakingLobbyScreen)ScreenManager.Instance.AttachScreen(EScreen.ChatMenu);
		CarcGameInfo info = GM.GameInfo;
		info.IsOnline = true;
		CarcPlayer ann = new CarcPlayer(Ann), me = new CarcPlayer(Me);
		info.AddPlayer(ann);
		info.AddPlayer(me);
		MatchmakingLobbyPlayer first = lobby.m_PlayerSlots[0], second = lobby.m_PlayerSlots[1];
		first.SetPlayer(ann);
		// The first SetPlayer takes the color for seat 0, and the later change to black still
		// shows in that slot.
		Assert.Equal(SceneLayouts.PlayerColors[0], first.m_MeepleImg.color);
		ann.PlayerColor = Color.black;
		// A player who is not in the game info leaves the slot waiting.
		second.SetPlayer(new CarcPlayer("Guest", 9, new HumanAgent()));
		Assert.Equal("Ann " + Color.black + " " + Ann.w_w_w_id, Slot(first));
		Assert.StartsWith("waiting", Slot(second));
		// In a private lobby a player shows only once in the game. Ann appears after her presence
		// is set and the player-changed event goes out.
		info.IsPrivate = true;
		second.SetPlayer(me);
		first.SetPlayer(ann);
		Assert.StartsWith(Me.name + " ", Slot(second));
		Assert.StartsWith("waiting", Slot(first));
		ann.Presence = EPlayerPresence.InGame;
		GenericEventManager.Instance.Dispatch(EGlobalEvent.OnDOWPlayerChanged, Ann);
		Assert.StartsWith("Ann ", Slot(first));
		first.Reset();
		Assert.Null(first.GetPlayer());
		// Reset keeps the color but clears the player, and the avatar id becomes -1.
		Assert.Equal("waiting " + Color.black + " -1", Slot(first));
	}

	[Fact]
	public void ResumingARunningOnlineGameLoadsTheGameScene()
	{
		Boot();
		ServerGame game = S.AddGame(Conf(aExp: 3), GameStatus.in_progress, Ann, Me);
		// clock[0] is Ann's, the first seat. After loading it reads between 1100 and 1200 seconds.
		game.Status.clock[0].clock.remaining = 1200;
		GM.ResumeOnlineGame(game.Id);
		// An invitation accepted while the resume is pending is ignored: the resumed game loads.
		GM.AccepteInvitePrivateGame(Open(Conf(aPrivate: true), Ann).Id);
		Assert.True(Is(EScreen.LoadingScreen));
		TestWorld.Until(() => GM.Game != null && Is(EScreen.HUDScreen));
		Assert.True(GM.GameInfo.IsOnline);
		Assert.Equal(new[] { "Ann", Me.name }, GM.GameInfo.Players.Select(p => p.Name));
		Assert.True(GM.GameInfo.GameVersions.HasFlag((int)EGameVersion.Abbot));
		Assert.InRange(GM.GameInfo.Players[0].GetRemainingTime().TotalSeconds, 1100, 1200);
		Assert.Equal(game.Id, Dow.ServerConnection.GameId);
	}

	[Fact]
	public void ResumingAnOverMissingOrCutOffGameGoesBackToTheMenu()
	{
		Boot();
		GM.ResumeOnlineGame(S.AddGame(Conf(), GameStatus.canceled, Ann, Me).Id);
		TestWorld.Until(() => !GM.IsLoadingGame);
		Assert.True(Is(EScreen.MainMenuScreen) && !Is(EScreen.LoadingScreen) && GM.Game == null);
		// An unknown id keeps loading across two forced refreshes of the resume list, then gives
		// up and returns to the menu.
		GM.ResumeOnlineGame(99);
		TestWorld.Until(() => GM.IsLoadingOnlineGame);
		for (int i = 0; i < 2; i++)
		{
			TestWorld.Frames(2);
			Assert.True(GM.IsLoadingGame);
			NordadexManager.Instance.ForceRefreshResumeGameList();
		}
		TestWorld.Frames(2);
		Assert.False(GM.IsLoadingGame);
		Assert.True(Is(EScreen.MainMenuScreen) && !Is(EScreen.LoadingScreen));
		GM.ResumeOnlineGame(99);
		TestWorld.Until(() => GM.IsLoadingOnlineGame);
		// A disconnect during the load also ends at the menu, with exactly one no-internet popup.
		S.DisconnectAll();
		TestWorld.Frames(60);
		Assert.False(GM.IsLoadingGame);
		Assert.True(Is(EScreen.MainMenuScreen) && !Is(EScreen.LoadingScreen));
		Assert.Single(ScreenManager.Instance.GetScreens(EScreen.GenericPopup));
		Assert.Contains("No internet", Popup());
	}

	[Fact]
	public void AnInvitationIsShownOnceAndAcceptingItOpensThePrivateLobby()
	{
		Boot();
		ServerGame game = Open(Conf(3, aPrivate: true), Ann, Bob);
		// Bob has forfeited, so the lobby lists him as a Medium robot.
		game.Status.forfeiters.Add(Bob.id);
		S.Invite(game.Id, Ann, Me);
		// The repeated invitation still gives a single popup.
		S.Invite(game.Id, Ann, Me);
		TestWorld.Frames(3);
		InvitationPopup popup = (InvitationPopup)Assert.Single(ScreenManager.Instance.GetScreens(EScreen.InvitePopup));
		Assert.Contains("Ann's game", TestWorld.Text(popup));
		TestWorld.Click(popup, "m_AcceptBtn");
		TestWorld.Frames(5);
		BaseScreen lobby = TestWorld.Screen<BaseScreen>(EScreen.LobbyPrivate);
		Assert.True(lobby.gameObject.activeSelf && !TestWorld.Screen<BaseScreen>(EScreen.MainMenuScreen).gameObject.activeSelf);
		Assert.True(GM.GameInfo.IsPrivate);
		Assert.Equal(game.Id, Dow.ServerConnection.GameId);
		Assert.Equal("Ann:Human Bob:Medium " + Me.name + ":Human", string.Join(" ", GM.GameInfo.Players.Select(p => p.Name + ":" + (p.Agent is AIAgent ai ? ai.AILevel.ToString() : "Human"))));
		// Leaving the lobby shows the menu beneath it, which starts and resets the game info.
		TestWorld.Click(lobby, "OnBackClick");
		TestWorld.Frames(3);
		Assert.True(TestWorld.Screen<BaseScreen>(EScreen.MainMenuScreen).gameObject.activeSelf && !Is(EScreen.LobbyPrivate));
		Assert.False(GM.GameInfo.IsPrivate);
	}

	[Fact]
	public void InvitationsAreDeclinedWhenOutdatedOrWaitingAndADenialOrACancelCloseThem()
	{
		Boot();
		ServerGame[] games = Enumerable.Range(0, 5).Select(i => Open(Conf(aPrivate: true), Ann)).ToArray();
		// A newer required version declines the invitation and shows the update popup. While
		// current game details are set, the next invitation is declined without a popup.
		S.ClientVersion = "99.0";
		S.Invite(games[0].Id, Ann, Me);
		TestWorld.Frames(2);
		Assert.Contains("new version", Popup());
		Ok();
		S.ClientVersion = OnlineVersionChecker.LocalVersion;
		Dow.Persistence.CurrentGameDetails = games[1].Details;
		S.Invite(games[2].Id, Ann, Me);
		TestWorld.Frames(2);
		// Cleared so the later invitations are not declined.
		Dow.Persistence.CurrentGameDetails = null;
		Assert.Equal(new[] { games[0].Id, games[2].Id }, S.DeclinedInvitations.Select(i => i.GameId));
		Assert.False(Is(EScreen.InvitePopup));
		games[3].DenyJoin = LobbyJoinDeniedRequest.JoinError.GameNotFound;
		S.Invite(games[3].Id, Ann, Me);
		S.Invite(games[4].Id, Ann, Me);
		TestWorld.Frames(2);
		Assert.Equal(2, ScreenManager.Instance.GetScreens(EScreen.InvitePopup).Count);
		GM.CancelAllPendingInvitePopup();
		Assert.False(Is(EScreen.InvitePopup));
		// Accepting a game the server reports as not found leaves the client on the menu.
		GM.AccepteInvitePrivateGame(games[3].Id);
		TestWorld.Frames(3);
		Assert.True(Is(EScreen.MainMenuScreen) && !Is(EScreen.LobbyPrivate) && !Is(EScreen.LoadingScreen));
	}

	[Fact]
	public void SixtyFiveSecondsOfflineInAnOnlineMatchOffersAReloadThatResumesIt()
	{
		Boot();
		ServerGame game = Match();
		GameInstance first = GM.Game;
		TestWorld.Online = false;
		// Once the loss is seen, 630 frames of 0.1 s (63 s) show no popup. 30 more (66 s) bring
		// the reload offer, and Ok loads a new instance of the same game.
		TestWorld.Until(() => !ConnectionManager.Instance.Connected, 600, 0.1f);
		TestWorld.Frames(630, 0.1f);
		Assert.False(Is(EScreen.GenericPopup));
		TestWorld.Frames(30, 0.1f);
		Assert.Contains("will reload", Popup());
		Ok();
		TestWorld.Until(() => GM.Game != null && GM.Game != first && Is(EScreen.HUDScreen));
		Assert.Equal(game.Id, Dow.Persistence.CurrentGameDetails.game_id);
	}

	[Fact]
	public void AnErrorWithoutAKnownGameOrInALocalMatchLeavesToTheMenu()
	{
		Boot();
		Match();
		S.Reachable = false;
		S.DisconnectAll();
		TestWorld.Frames(2);
		// Unreachable server: the error gives the no-internet popup and ends at the menu.
		GM.ProcessErrorDuringMatch();
		Assert.Contains("No internet", Popup());
		Ok();
		TestWorld.Until(() => GM.Game == null && Is(EScreen.MainMenuScreen));
		GM.GameInfo.AddPlayer(new CarcPlayer("Ann", 1, new HumanAgent()));
		GM.GameInfo.AddPlayer(new CarcPlayer("Bob", 2, new HumanAgent()));
		// A local match with a save name: the error keeps the single local save and says
		// disconnected.
		IglooSaveGameManager.Instance.CurrentSaveGame = "Save";
		GM.LoadGame();
		TestWorld.Until(() => GM.Game != null && GM.Game.GameStarted);
		GM.ProcessErrorDuringMatch();
		Assert.Equal(1, IglooSaveGameManager.Instance.LocalSaveGameCount);
		Assert.Contains("disconnected", Popup());
		Ok();
		TestWorld.Until(() => GM.Game == null && Is(EScreen.MainMenuScreen));
	}

	[Fact]
	public void AStartedOnlineMatchThatCannotReconnectQuitsToTheMenu()
	{
		Boot();
		Match();
		float timeout = DOWManager.ReconnectTimeout;
		// One second keeps the test short. It is static, so finally puts the old value back for
		// other tests.
		DOWManager.ReconnectTimeout = 1f;
		try
		{
			S.Reachable = false;
			S.DisconnectAll();
			TestWorld.Until(() => GM.Game == null && Is(EScreen.MainMenuScreen));
			Assert.Contains("No internet", Popup());
		}
		finally { DOWManager.ReconnectTimeout = timeout; }
	}

	[Fact]
	public void AnOnlineMatchSendsMyClockEveryFiveSeconds()
	{
		Boot();
		ServerGame game = Match();
		PlayerClock mine = game.Status.clock.First(c => c.player_id == Me.id);
		// No clock is sent by frame 280. By frame 310 the server holds about five seconds less.
		TestWorld.Frames(280);
		Assert.Equal(3600, mine.clock.remaining);
		TestWorld.Frames(30);
		Assert.InRange(mine.clock.remaining, 3594, 3596);
	}

	/// <summary>A second client of the server stand-in, signed in and in the game.</summary>
	static ServerConnection Client(string aName, string aPassword, ServerGame aGame)
	{
		ServerConnection client = Client(aName, aPassword);
		// Switching to the game makes this client receive its moves.
		client.SwitchedToGameRequest(aGame.Id);
		return client;
	}

	static GameInstance Resume(ServerGame aGame)
	{
		GameInstance before = GM.Game;
		GM.ResumeOnlineGame(aGame.Id);
		// Waits up to 1200 for a new instance to reach the PlayTurn phase.
		TestWorld.Until(() => GM.Game != null && GM.Game != before && GM.Game.GameFlow.Phase == GameFlow.EGamePhase.PlayTurn, 1200);
		return GM.Game;
	}

	[Fact]
	public void WhileSignedInTheUserGamesAreAskedEveryFewSeconds()
	{
		Boot();
		// The failed resume of an unknown id must first return to the menu before the match
		// starts.
		GM.ResumeOnlineGame(99);
		TestWorld.Until(() => !GM.IsLoadingGame, 1200);
		Assert.True(Is(EScreen.MainMenuScreen) && !Is(EScreen.LoadingScreen));
		ServerGame game = Match(false);
		S.SetTurn(game.Id, Me.id);
		// The list says it is my turn while the match waits on Ann, so the periodic poll of my
		// games offers a reload within 360.
		TestWorld.Until(() => Popup().Contains("will reload"), 360);
	}

	[Fact]
	public void MovesGoThroughTheServerWhichKeepsTheStateThatARejoinRestores()
	{
		Boot();
		ServerGame game = S.AddGame(Conf(), GameStatus.in_progress, Ann, Me);
		ServerConnection ann = Client("Ann", "a", game);
		List<GameEvent> annHears = new List<GameEvent>();
		ann.MoveEvent += (id, player, move) => annHears.Add(JsonConvert.DeserializeObject<GameEvent>(move));
		Resume(game);
		List<string> dealt = TileManager.Instance.GetTilesLeftIds();
		GameInstance match = Resume(game);
		// Two loads give the same tiles left, so the deck comes from the server state.
		Assert.Equal(dealt, TileManager.Instance.GetTilesLeftIds());
		GameEvent annMove = match.Board.BoardState.GetValidPlacements(match.GameFlow.CurrentTile)[0];
		ann.SendMove(game.Id, JsonConvert.SerializeObject(annMove), null);
		// Two tiles are the start tile and Ann's move, after which it is my turn.
		TestWorld.Until(() => match.Board.BoardState.TileCount == 2 && match.GameFlow.Phase == GameFlow.EGamePhase.PlayTurn);
		Assert.Equal(Me.id, game.Status.active_player);
		GameEvent mine = match.Board.BoardState.GetValidPlacements(match.GameFlow.CurrentTile)[0];
		Assert.True(match.GameFlow.PlayHumanMove(mine.X, mine.Y, mine.Rotation));
		TestWorld.Frames(2);
		ann.Poll();
		// Ann hears her own move echoed back, then mine, in order.
		Assert.Equal(new[] { annMove.TileId, mine.TileId }, annHears.Select(m => m.TileId));
		Assert.Equal(Ann.id, game.Status.active_player);
		Assert.False(GM.GameInfo.GameState.HasGameEventTemp);
		match = Resume(game);
		// The rejoin restores all three tiles and Ann's turn from the server.
		Assert.Equal(3, match.Board.BoardState.TileCount);
		Assert.Equal("Ann", GM.GameInfo.CurrentPlayer.Name);
	}

	[Fact]
	public void PlayersJoiningLeavingAndForfeitingShowOnTheirPanels()
	{
		Boot();
		ServerGame game = S.AddGame(Conf(), GameStatus.in_progress, Ann, Me);
		Resume(game);
		HUDScreen hud = TestWorld.Screen<HUDScreen>(EScreen.HUDScreen);
		// Players[1] is me and Players[0] is Ann, following the seat order.
		HUDPlayer mine = hud.GetHUDPlayer(GM.GameInfo.Players[1]), hers = hud.GetHUDPlayer(GM.GameInfo.Players[0]);
		Assert.False(mine.PlayerAnimator.GetBool("IsDisconnected"));
		ServerConnection ann = Client("Ann", "a", game);
		ann.LeaveLobby(game.Id);
		TestWorld.Frames(2);
		Assert.True(hers.PlayerAnimator.GetBool("IsDisconnected"));
		ann.SwitchedToGameRequest(game.Id);
		TestWorld.Frames(2);
		Assert.False(hers.PlayerAnimator.GetBool("IsDisconnected"));
		ann.Forfeit(game.Id);
		TestWorld.Frames(2);
		// A forfeit marks Ann disconnected and shows the Medium robot avatar, and the turn then
		// reaches me.
		Assert.True(hers.PlayerAnimator.GetBool("IsDisconnected") && hers.MediumAIAvatar.gameObject.activeSelf);
		TestWorld.Until(() => GM.GameInfo.CurrentPlayer.Name == Me.name);
	}

	[Fact]
	public void ARobotSeatOfAnOnlineGamePlaysTheSameMoveOnEveryDevice()
	{
		Boot();
		ServerGame game = S.AddGame(Conf(3), GameStatus.in_progress, Bob, Me, Ann);
		// Bob's forfeit makes his first seat a robot that moves before me.
		game.Status.forfeiters.Add(Bob.id);
		// A row of six road tiles east of the start tile: the cloister drawn next fits beside eleven of them.
		game.Status.game_state = System.Text.Encoding.UTF8.GetBytes("{\"GameVersions\":1,\"Players\":[" + string.Join(",", game.Status.players.Select((p, i) => "{\"Slot\":" + i + ",\"WWWId\":" + p.w_w_w_id + "}"))
			+ "],\"Moves\":[" + string.Join(",", Enumerable.Range(0, 7).Select(x => "{\"TileId\":\"Base_" + (x > 0 ? 1 : 0) + "_" + x + "\",\"X\":" + x + "}")) + "],\"TilesLeft\":[\"Base_14_0\",\"Base_14_1\"]}");
		List<string> played = new List<string>();
		for (int load = 0; load < 2; load++)
		{
			GameInstance match = Resume(game);
			TestWorld.Until(() => GM.GameInfo.CurrentPlayer.Name == Me.name);
			// Eight tiles are the seven stored moves plus the robot's move.
			Assert.Equal(8, match.Board.BoardState.TileCount);
			GameEvent robot = GM.GameInfo.CarcGameState.Moves.Last();
			played.Add(robot.TileId + " " + robot.X + "," + robot.Y + " " + robot.Rotation);
		}
		// Both loads give the same robot move, so every device that loads the game computes the
		// same play.
		Assert.Equal(played[0], played[1]);
	}

	[Fact]
	public void AGameListSayingItIsMyTurnWhileTheMatchWaitsOnAnotherPlayerReloadsIt()
	{
		// Each pair is (me first, list says my turn). Only when the list says my turn while the
		// match waits on Ann does the reload popup appear.
		foreach (var (meFirst, myTurn) in new[] { (false, false), (true, true), (false, true) })
		{
			Boot();
			ServerGame game = Match(meFirst);
			S.SetTurn(game.Id, myTurn ? Me.id : Bob.id);
			NordadexManager.Instance.ForceRefreshResumeGameList();
			TestWorld.Frames(3);
			Assert.Equal(!meFirst && myTurn, Popup().Contains("will reload"));
		}
	}
}
