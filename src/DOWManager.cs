using System;
using System.Collections.Generic;
using System.Text;
using com.zenmerix;
using com.zenmerix.async;
using NordadexDigital.PlayReal.Plugin.Network;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Client side of the online service: signs in (and signs in again after a lost connection),
/// keeps the lists of the last answers, joins and leaves lobbies, and turns the connection's
/// answers into GenericEventManager events.
/// </summary>
public class DOWManager {
	/// <summary>Games a player must have played to join a ranked game (the game list's tooltip says 20).</summary>
	public const int GAMES_PLAYED_FOR_RANKED = 20;
	/// <summary>Seconds between two sign-in attempts after a lost connection.</summary>
	public static float ReconnectDelay = 2f;
	/// <summary>Seconds of trying before OnCantReconnectToServerEvent.</summary>
	public static float ReconnectTimeout = 30f;
	/// <summary>Seconds between two requests for the user's games while signed in.</summary>
	private const float USER_GAMES_DELAY = 5f;

	public event Action<IGameDetails, Player> OnReceiveGameInvite;
	/// <summary>Raised when a new list of open games (LobbyGameList) arrives.</summary>
	public event Action OnReceiveLobbyGameList;

	private readonly Dictionary<long, GameDetails> m_GameDetails = new Dictionary<long, GameDetails>();
	private readonly Dictionary<int, Player> m_KnownPlayers = new Dictionary<int, Player>();
	private readonly HashSet<long> m_DisplayedInvites = new HashSet<long>();
	private readonly List<Action<bool>> m_LoginCallbacks = new List<Action<bool>>();
	private string m_UserName;
	private string m_Password;
	private bool m_Reconnecting;
	private float m_ReconnectElapsed;
	private float m_SinceLastAttempt;
	private float m_SinceUserGames;

	public Persistence Persistence { get; private set; }
	public ServerConnection ServerConnection { get; private set; }
	public List<StatusReport> CurrentUserAllGameList { get; private set; }
	public List<StatusReport> CurrentInProgressUserGameList { get; private set; }
	/// <summary>The user's games to resume: all but confirmed-finished ones, those the user forfeited or
	/// left, and those lost on time.</summary>
	public List<StatusReport> OnGoingGameList { get; private set; }
	/// <summary>Running games where the user's clock is out and no forfeit is recorded yet.</summary>
	public List<StatusReport> ForfeitTimeOutGameList { get; private set; }
	public List<GameDetails> LobbyGameList { get; private set; }
	public List<Player> Friends { get; private set; }
	public int OnlinePlayerCount { get; private set; }
	public bool IsInMainLobby { get; private set; }
	public bool IsGameStarted { get; private set; }

	public bool IsLoggedIn {
		get { return Persistence.ConnectedPlayer != null && ServerConnection.ConnectionState == ConnectionState.Authenticated; }
	}

	public bool IsWaitingForStartPrivateGame {
		get {
			GameDetails current = Persistence.CurrentGameDetails;
			return current != null && current.configuration != null && current.configuration.is_private && !IsGameStarted;
		}
	}

	public DOWManager() {
		Persistence = new Persistence();
		CurrentUserAllGameList = new List<StatusReport>();
		CurrentInProgressUserGameList = new List<StatusReport>();
		OnGoingGameList = new List<StatusReport>();
		ForfeitTimeOutGameList = new List<StatusReport>();
		LobbyGameList = new List<GameDetails>();
		Friends = new List<Player>();
		ServerConnection = new ServerConnection();
		ServerConnection.LoginEvent += OnLogin;
		ServerConnection.DisconnectedEvent += OnDisconnected;
		ServerConnection.PlayerInfoEvent += request => Remember(request.player);
		ServerConnection.UserGamesEvent += OnUserGames;
		ServerConnection.LobbyGamesEvent += OnLobbyGames;
		ServerConnection.OnlineCountEvent += count => OnlinePlayerCount = count;
		ServerConnection.FriendsEvent += OnFriends;
		ServerConnection.LobbyJoinedEvent += OnLobbyJoined;
		ServerConnection.LobbyJoinDeniedEvent += request => Dispatch(EGlobalEvent.OnPlayerJoinLobbyDenied, request.error);
		ServerConnection.LobbyLeftEvent += (gameId, player) => Dispatch(EGlobalEvent.OnDOWPlayerChanged, player);
		ServerConnection.InvitationEvent += OnInvitation;
		ServerConnection.AvatarUrlEvent += OnAvatarUrl;
		ServerConnection.LobbyJoinedEvent += (details, player) => SetPresence(details.game_id, player, EPlayerPresence.InGame);
		ServerConnection.LobbyLeftEvent += (gameId, player) => SetPresence(gameId, player, EPlayerPresence.Absent);
		ServerConnection.ForfeitEvent += OnForfeit;
		ServerConnection.MoveEvent += OnMove;
	}

	/// <summary>
	/// Signs in with this account; aCallback gets the result (true at once when already signed in).
	/// The account is kept to sign in again after a lost connection.
	/// </summary>
	public void Login(string aUserName, string aPassword, Action<bool> aCallback) {
		if (IsLoggedIn) {
			aCallback.SafeInvoke(true);
			return;
		}
		m_UserName = aUserName;
		m_Password = aPassword;
		m_Reconnecting = false;
		if (aCallback != null) {
			m_LoginCallbacks.Add(aCallback);
		}
		if (ServerConnection.ConnectionState == ConnectionState.Disconnected) {
			ServerConnection.Connect(aUserName, aPassword);
		}
	}

	/// <summary>
	/// Delivers the connection's answers, asks for the user's games every USER_GAMES_DELAY seconds while
	/// signed in, and while reconnecting tries again every ReconnectDelay seconds when the internet is up,
	/// until ReconnectTimeout.
	/// </summary>
	public void Update(float aDeltaTime) {
		ServerConnection.Poll();
		m_SinceUserGames += aDeltaTime;
		if (IsLoggedIn && m_SinceUserGames >= USER_GAMES_DELAY) {
			m_SinceUserGames = 0f;
			ServerConnection.RequestUserGames();
		}
		if (!m_Reconnecting || ServerConnection.ConnectionState != ConnectionState.Disconnected) {
			return;
		}
		m_ReconnectElapsed += aDeltaTime;
		m_SinceLastAttempt += aDeltaTime;
		if (m_ReconnectElapsed >= ReconnectTimeout) {
			m_Reconnecting = false;
			Dispatch(EGlobalEvent.OnCantReconnectToServerEvent);
		} else if (m_SinceLastAttempt >= ReconnectDelay && (!MonoSingleton<ConnectionManager>.IsInstantiated || ConnectionManager.Instance.Connected)) {
			m_SinceLastAttempt = 0f;
			ServerConnection.Connect(m_UserName, m_Password);
		}
	}

	/// <summary>Signs out for good: no reconnection follows.</summary>
	public void Dispose() {
		m_Reconnecting = false;
		m_UserName = null;
		Persistence.ConnectedPlayer = null;
		ServerConnection.Disconnect();
	}

	public Player GetMyPlayer() {
		return Persistence.ConnectedPlayer;
	}

	/// <summary>A player seen in an answer; unknown ones are asked for, and null is returned meanwhile.</summary>
	public Player GetPlayerWithWWWId(int aWWWId) {
		Player player;
		if (m_KnownPlayers.TryGetValue(aWWWId, out player)) {
			return player;
		}
		ServerConnection.AskPlayerInfoRequest(aWWWId);
		return null;
	}

	public bool IsFriend(Player aPlayer) {
		return aPlayer != null && Friends.Exists(friend => friend.w_w_w_id == aPlayer.w_w_w_id);
	}

	public void UpdateFriends_Ignores() {
		ServerConnection.RequestFriends();
	}

	public void JoinMainLobby() {
		IsInMainLobby = true;
		RequestLobbyGameList();
	}

	public void ExitMainLobby(bool aKeepGameList) {
		IsInMainLobby = false;
		if (!aKeepGameList) {
			LobbyGameList = new List<GameDetails>();
		}
	}

	/// <summary>Asks for the open games and the online count; OnReceiveLobbyGameList follows.</summary>
	public void RequestLobbyGameList() {
		ServerConnection.RequestOnlineCount();
		ServerConnection.RequestLobbyGames();
	}

	public void RefreshUserGameList() {
		ServerConnection.RequestOnlineCount();
		ServerConnection.RequestUserGames();
	}

	/// <summary>The server answers with the user's whole game list (OnReceiveUserGameList).</summary>
	public void GetUpdatedGameData(long aGameId) {
		ServerConnection.RequestUserGames();
	}

	public void JoinLobby(long aGameId) {
		ServerConnection.JoinLobby(aGameId);
	}

	/// <summary>Leaves the lobby or match being played; a public lobby frees the seat.</summary>
	public void QuitLobbyOrGame() {
		if (Persistence.CurrentGameDetails != null && IsLoggedIn) {
			ServerConnection.LeaveLobby(Persistence.CurrentGameDetails.game_id);
		}
		Persistence.CurrentGameDetails = null;
		IsGameStarted = false;
	}

	public void RejoinGame(StatusReport aGame) {
		GameDetails details;
		if (!m_GameDetails.TryGetValue(aGame.game_id, out details)) {
			details = new GameDetails { game_id = aGame.game_id, players = aGame.players };
		}
		Persistence.CurrentGameDetails = details;
		IsGameStarted = aGame.status == GameStatus.in_progress;
		CarcGameInfo info = MonoSingleton<NordadexManager>.Instance.GameInfo;
		if (details.configuration != null) {
			CarcGameConfigurationData data = info.ExtractGameData(details.configuration);
			info.SetExpansion(data.GameVersions);
			info.SetOption(data.GameOptions);
		}
		// The game's seats with their clocks: players who forfeited, left or ran out of time play on as robots.
		foreach (Player player in aGame.players) {
			PlayerClock clock = aGame.clock.Find(c => c.player_id == player.id);
			bool left = HasLeft(aGame, player.id);
			bool gone = left || IsOutOfTime(aGame, player.id);
			CarcPlayer seat = new CarcPlayer(player);
			seat.Presence = left ? EPlayerPresence.Absent : EPlayerPresence.InGame;
			seat.Agent = gone && player.id != GetMyPlayer().id ? new AIAgent(EAILevel.Medium) : new HumanAgent();
			info.AddPlayer(seat);
			if (clock != null && seat.ClockArmed()) {
				seat.SetClock(seat.GetGameTotalTime().TotalSeconds, clock.clock.remaining);
			}
		}
		info.GameStateBinary = aGame.game_state;
		ServerConnection.SwitchedToGameRequest(aGame.game_id);
	}

	/// <summary>A move played at this device in the current online game goes to the server with the game state
	/// after it, and is the pending TempEvent until the server confirms it.</summary>
	public void SendMove(GameEvent aMove) {
		CarcGameInfo info = MonoSingleton<NordadexManager>.Instance.GameInfo;
		info.GameState.TempEvent = aMove;
		ServerConnection.SendMove(Persistence.CurrentGameDetails.game_id, JsonConvert.SerializeObject(aMove), Encoding.UTF8.GetBytes(info.CarcGameState.GetSaveGameData()));
	}

	public void Forfeit(long aGameId) {
		ServerConnection.Forfeit(aGameId);
	}

	/// <summary>Sends the local player's remaining time in the current online game.</summary>
	public void UpdatePlayerClock() {
		CarcGameInfo gameInfo = MonoSingleton<NordadexManager>.Instance.GameInfo;
		CarcPlayer me = gameInfo != null ? gameInfo.GetMyOnlinePlayer() : null;
		if (me != null && me.ClockArmed() && Persistence.CurrentGameDetails != null) {
			ServerConnection.UpdateClock(Persistence.CurrentGameDetails.game_id, me.GetRemainingTime().TotalSeconds);
		}
	}

	public void GetUrlAvatar(int aWWWId) {
		ServerConnection.RequestAvatarUrl(aWWWId);
	}

	public ECannotJoinReason CanJoin(GameDetails aGame) {
		Player me = GetMyPlayer();
		GameConfiguration configuration = aGame.configuration;
		if (me == null || configuration == null) {
			return ECannotJoinReason.None;
		}
		if (configuration.ranked && me.games_played < GAMES_PLAYED_FOR_RANKED) {
			return ECannotJoinReason.NotEnoughGamePlayed;
		}
		if (me.karma < configuration.min_karma) {
			return ECannotJoinReason.NotEnoughKarma;
		}
		if (me.rank < configuration.min_rank) {
			return ECannotJoinReason.NotEnoughRank;
		}
		return ECannotJoinReason.None;
	}

	/// <summary>Lets an invitation for this game raise OnReceiveGameInvite again.</summary>
	public void RemoveInviteGameFromListDisplayedPopup(long aGameId) {
		m_DisplayedInvites.Remove(aGameId);
	}

	public void DeclineGameInvite(long aGameId) {
		m_DisplayedInvites.Remove(aGameId);
		ServerConnection.DeclineInvitation(aGameId);
	}

	private void OnLogin(LoginError aError, Player aPlayer) {
		if (aError == LoginError.None) {
			Persistence.ConnectedPlayer = aPlayer;
			Remember(aPlayer);
			m_Reconnecting = false;
			ServerConnection.RequestFriends();
			ServerConnection.RequestOnlineCount();
			if (IsInMainLobby) {
				ServerConnection.RequestLobbyGames();
			}
			if (Persistence.CurrentGameDetails != null) {
				ServerConnection.SwitchedToGameRequest(Persistence.CurrentGameDetails.game_id);
			}
			Dispatch(EGlobalEvent.OnUserIsConnected);
		} else {
			Debug.LogWarning("DOWManager::OnLogin failed: " + aError);
			Dispatch(EGlobalEvent.OnNordadexError, aError == LoginError.ServerUnreachable ? EErrorNordadex.GameServer_ConnectionFailed : EErrorNordadex.Login_BadCredentials);
			if (m_Reconnecting && aError == LoginError.BadCredentials) {
				m_Reconnecting = false;
				Dispatch(EGlobalEvent.OnCantReconnectToServerEvent);
			}
		}
		ReportLogin(aError == LoginError.None);
	}

	private void OnDisconnected() {
		bool wasSignedIn = Persistence.ConnectedPlayer != null;
		Persistence.ConnectedPlayer = null;
		if (wasSignedIn && m_UserName != null) {
			m_Reconnecting = true;
			m_ReconnectElapsed = 0f;
			m_SinceLastAttempt = 0f;
		}
		ReportLogin(false);
		Dispatch(EGlobalEvent.OnDisconnectedFromServerEvent);
	}

	private void ReportLogin(bool aSuccess) {
		Action<bool>[] callbacks = m_LoginCallbacks.ToArray();
		m_LoginCallbacks.Clear();
		foreach (Action<bool> callback in callbacks) {
			callback(aSuccess);
		}
	}

	private static bool HasLeft(StatusReport aGame, int aPlayerId) {
		return aGame.forfeiters.Contains(aPlayerId) || aGame.left_players.Contains(aPlayerId);
	}

	private static bool IsOutOfTime(StatusReport aGame, int aPlayerId) {
		return aGame.clock.Exists(entry => entry.player_id == aPlayerId && entry.clock.remaining <= 0);
	}

	private void OnUserGames(List<StatusReport> aReports, List<GameDetails> aDetails) {
		foreach (GameDetails details in aDetails) {
			m_GameDetails[details.game_id] = details;
		}
		int myId = Persistence.ConnectedPlayer != null ? Persistence.ConnectedPlayer.id : -1;
		List<StatusReport> inProgress = new List<StatusReport>();
		List<StatusReport> onGoing = new List<StatusReport>();
		List<StatusReport> timeOut = new List<StatusReport>();
		foreach (StatusReport report in aReports) {
			report.players.ForEach(Remember);
			bool running = report.status == GameStatus.in_progress;
			bool gone = HasLeft(report, myId);
			bool outOfTime = IsOutOfTime(report, myId);
			if (running) {
				inProgress.Add(report);
			}
			if (running && !gone && outOfTime) {
				timeOut.Add(report);
			} else if (!gone && report.status != GameStatus.finished_confirmed) {
				onGoing.Add(report);
			}
			if (running && Persistence.CurrentGameDetails != null && Persistence.CurrentGameDetails.game_id == report.game_id) {
				IsGameStarted = true;
			}
		}
		CurrentUserAllGameList = aReports;
		CurrentInProgressUserGameList = inProgress;
		OnGoingGameList = onGoing;
		ForfeitTimeOutGameList = timeOut;
		Dispatch(EGlobalEvent.OnReceiveUserGameList);
	}

	private void OnLobbyGames(List<GameDetails> aGames) {
		foreach (GameDetails details in aGames) {
			m_GameDetails[details.game_id] = details;
			details.players.ForEach(Remember);
		}
		LobbyGameList = aGames;
		if (OnReceiveLobbyGameList != null) {
			OnReceiveLobbyGameList();
		}
	}

	private void OnFriends(List<Player> aFriends) {
		aFriends.ForEach(Remember);
		Friends = aFriends;
	}

	private void OnLobbyJoined(GameDetails aDetails, Player aPlayer) {
		Remember(aPlayer);
		m_GameDetails[aDetails.game_id] = aDetails;
		Player me = GetMyPlayer();
		if (me != null && me.w_w_w_id == aPlayer.w_w_w_id) {
			Persistence.CurrentGameDetails = aDetails;
			IsGameStarted = false;
		} else if (Persistence.CurrentGameDetails != null && Persistence.CurrentGameDetails.game_id == aDetails.game_id) {
			Persistence.CurrentGameDetails = aDetails;
		}
		Dispatch(EGlobalEvent.OnPlayerJoinedLobby, aPlayer);
		Dispatch(EGlobalEvent.OnDOWPlayerChanged, aPlayer);
	}

	/// <summary>An invitation raises OnReceiveGameInvite once per game until it is declined or removed.</summary>
	private void OnInvitation(GameDetails aDetails, Player aFrom) {
		Remember(aFrom);
		m_GameDetails[aDetails.game_id] = aDetails;
		if (m_DisplayedInvites.Add(aDetails.game_id) && OnReceiveGameInvite != null) {
			OnReceiveGameInvite(aDetails, aFrom);
		}
	}

	private void OnAvatarUrl(int aWWWId, string aUrl) {
		if (!string.IsNullOrEmpty(aUrl)) {
			Dispatch(EGlobalEvent.OnGetAvatarUrlSucess, aWWWId, aUrl);
		}
	}

	/// <summary>The online game being played when it is aGameId, else null.</summary>
	private CarcGameInfo CurrentGame(long aGameId) {
		CarcGameInfo info = MonoSingleton<NordadexManager>.Instance.GameInfo;
		GameDetails current = Persistence.CurrentGameDetails;
		return info != null && info.IsOnline && current != null && current.game_id == aGameId ? info : null;
	}

	/// <summary>My own move comes back as the server's confirmation; another player's is pushed for GameFlow to play.</summary>
	private void OnMove(long aGameId, Player aPlayer, string aMove) {
		CarcGameInfo info = CurrentGame(aGameId);
		if (info == null) {
			return;
		}
		if (info.IsMyPlayer(aPlayer)) {
			info.GameState.TempEvent = null;
		} else {
			info.GameState.PushEvent(JsonConvert.DeserializeObject<GameEvent>(aMove));
		}
	}

	/// <summary>A player joining or leaving the current game: its seat's presence follows.</summary>
	private CarcPlayer SetPresence(long aGameId, Player aPlayer, EPlayerPresence aPresence) {
		CarcGameInfo info = CurrentGame(aGameId);
		CarcPlayer seat = info != null ? info.Players.Find(p => p.WWWPlayerID == aPlayer.w_w_w_id) : null;
		if (seat != null) {
			seat.Presence = aPresence;
		}
		return seat;
	}

	/// <summary>A player forfeiting the current game is gone, and a medium robot plays the seat.</summary>
	private void OnForfeit(long aGameId, Player aPlayer) {
		CarcPlayer seat = SetPresence(aGameId, aPlayer, EPlayerPresence.Absent);
		if (seat != null) {
			seat.Agent = new AIAgent(EAILevel.Medium);
		}
	}

	private void Remember(Player aPlayer) {
		if (aPlayer != null) {
			m_KnownPlayers[aPlayer.w_w_w_id] = aPlayer;
		}
	}

	private static void Dispatch(EGlobalEvent aEvent, params object[] aArgs) {
		GenericEventManager events = MonoSingleton<GenericEventManager>.Instance;
		if (events != null) {
			events.Dispatch(aEvent, aArgs);
		}
	}
}
