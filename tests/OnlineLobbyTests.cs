/*
 * Lobby and invitation tests of the partial OnlineTests class. They reuse its Boot, Open, Conf and
 * OpenList helpers and the server S. A second ServerConnection logs in as Ann or Bob to join and
 * leave lobbies, while Seats reads what the lobby screen shows.
 */
using System;
using System.IO;
using System.Linq;
using allalor.screenmanager;
using com.zenmerix.async;
using com.zenmerix.server;
using NordadexDigital.PlayReal.Plugin.Network;
using Xunit;

public partial class OnlineTests
{
	/// <summary>A second client on the server, playing another player.</summary>
	static ServerConnection Client(string aName, string aPassword)
	{
		ServerConnection client = new ServerConnection();
		client.Connect(aName, aPassword);
		client.Poll();
		return client;
	}

	static string Seats(MatchmakingLobbyScreen aLobby)
	{
		// One entry per active slot, the player name or "-" when the name is hidden. For example
		// "Ann,-,Me" with Ann in the first of three seats.
		return string.Join(",", aLobby.m_PlayerSlots.Where(s => s.gameObject.activeSelf).Select(s => s.m_NameText.gameObject.activeSelf ? s.m_NameText.text : "-"));
	}

	static void Accept()
	{
		// Three frames for the invitation popup to show, then five after Accept for the private
		// lobby to open.
		TestWorld.Frames(3);
		TestWorld.Click(TestWorld.Screen<InvitationPopup>(EScreen.InvitePopup), "m_AcceptBtn");
		TestWorld.Frames(5);
	}

	[Fact]
	public void ALobbyFillsItsSeatsLeavesTheServerOnBackAndLoadsTheMatchTheServerStarts()
	{
		Boot();
		ServerGame game = Open(Conf(3, aPrivate: true), Ann, Bob), next = Open(Conf(aPrivate: true), Ann);
		S.Invite(game.Id, Ann, Me);
		Accept();
		MatchmakingLobbyScreen lobby = TestWorld.Screen<MatchmakingLobbyScreen>(EScreen.LobbyPrivate);
		// Ann and Bob belong to the game on the server but show as "-" until their clients join
		// the lobby, as Ann's join and leave below show.
		Assert.Equal("-,-," + Me.name, Seats(lobby));
		ServerConnection ann = Client("Ann", "a");
		ann.JoinLobby(game.Id);
		TestWorld.Frames(2);
		Assert.Equal("Ann,-," + Me.name, Seats(lobby));
		ann.LeaveLobby(game.Id);
		TestWorld.Frames(2);
		Assert.Equal("-,-," + Me.name, Seats(lobby));
		TestWorld.Click(lobby, "OnBackClick");
		TestWorld.Frames(3);
		S.Invite(next.Id, Ann, Me);
		Accept();
		// The server starts the second game, and the client loads it as its current game.
		S.StartGame(next.Id);
		TestWorld.Until(() => GM.Game != null && Is(EScreen.HUDScreen));
		Assert.Equal(next.Id, Dow.ServerConnection.GameId);

		// Boot(false) skips the login, because OpenList logs in through the popup itself.
		Boot(false);
		game = Open(Conf(4), Ann);
		TestWorld.Click(OpenList(), "OnJoinClick_" + game.Id);
		TestWorld.Frames(2);
		lobby = TestWorld.Screen<MatchmakingLobbyScreen>(EScreen.WaitingRoomScreen);
		ServerConnection bob = Client("Bob", "b");
		bob.JoinLobby(game.Id);
		TestWorld.Frames(2);
		Assert.Equal("Ann," + Me.name + ",Bob,-", Seats(lobby));
		bob.LeaveLobby(game.Id);
		TestWorld.Frames(2);
		Assert.Equal("Ann," + Me.name + ",-,-", Seats(lobby));
		TestWorld.Click(lobby, "OnBackClick");
		// Back removes me from the server game, leaving only Ann.
		Assert.Equal(new[] { Ann }, game.Status.players);
		Assert.True(Is(EScreen.MainMenuScreen));
	}

	[Fact]
	public void AnInvitationDeniedOnAcceptRemovedByAnotherAcceptOrCancelledShowsAgainWhenItComesAgain()
	{
		Boot();
		ServerGame denied = Open(Conf(aPrivate: true), Ann), cancelled = Open(Conf(aPrivate: true), Ann);
		// Accepting the denied invitation, the last one shown, closes both popups and opens no
		// lobby. A new invitation for the cancelled game shows again afterwards.
		denied.DenyJoin = LobbyJoinDeniedRequest.JoinError.GameNotFound;
		S.Invite(cancelled.Id, Ann, Me);
		S.Invite(denied.Id, Ann, Me);
		Accept();
		Assert.False(Is(EScreen.LobbyPrivate) || Is(EScreen.InvitePopup));
		S.Invite(cancelled.Id, Ann, Me);
		TestWorld.Frames(3);
		Assert.Equal(cancelled.Id, TestWorld.Screen<InvitationPopup>(EScreen.InvitePopup).GameId);
		GM.CancelAllPendingInvitePopup();
		TestWorld.Frames(1);
		S.Invite(denied.Id, Ann, Me);
		S.Invite(cancelled.Id, Ann, Me);
		TestWorld.Frames(3);
		// After cancelling every pending popup, both invitations show again in the order they
		// came.
		Assert.Equal(new[] { denied.Id, cancelled.Id }, ScreenManager.Instance.GetScreens(EScreen.InvitePopup).Select(s => ((InvitationPopup)s).GameId));
	}

	[Fact]
	public void TheStartsServerFileHoldsOpenGamesToJoin()
	{
		TestWorld.Boot();
		Me = S.AddAccount(LoginPopup.AccountName, LoginPopup.AccountPassword);
		// The file is read from the test output directory and adds games to S.Games.
		S.Load(Path.Combine(AppContext.BaseDirectory, "OnlineService", "StartServer.txt"));
		GameListScreen list = OpenList();
		Assert.Equal(new[] { "Ann's game", "Bob's game", "Ann's game" }, list.Entries.Select(e => e.m_GameNameText.text));
		// S.Games[3] is listed but cannot be joined. Joining S.Games[2] seats Bob, then me, and
		// leaves a free seat.
		Assert.False(Entry(list, S.Games[3]).m_JoinBtn.interactable);
		TestWorld.Click(list, "OnJoinClick_" + S.Games[2].Id);
		TestWorld.Frames(2);
		Assert.Equal("Bob," + Me.name + ",-", Seats(TestWorld.Screen<MatchmakingLobbyScreen>(EScreen.WaitingRoomScreen)));
	}
}
