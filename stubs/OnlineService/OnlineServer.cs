// Stand-in for the online service's game server: accounts, friends, games, lobbies and invitations held in memory, filled by the start or a test.
using System;
using System.Collections.Generic;
using System.IO;
using com.zenmerix.async;
using NordadexDigital.PlayReal.Plugin.Network;
using JoinError = com.zenmerix.async.LobbyJoinDeniedRequest.JoinError;

namespace com.zenmerix.server
{
	public class ServerAccount
	{
		public Player Player;
		public string Password;
		/// <summary>Counted by the online player count; set while a client is signed in, or by a test.</summary>
		public bool Online;
		public List<Player> Friends = new List<Player>();
	}

	public class ServerGame
	{
		public GameDetails Details;
		/// <summary>The live report (its players list is the details' one); tests may change it.</summary>
		public StatusReport Status;
		/// <summary>When set, every join is denied with it.</summary>
		public JoinError? DenyJoin;
		public long Id { get { return Details.game_id; } }
	}

	public class Invitation
	{
		public long GameId;
		public Player From;
		public Player To;
	}

	public class OnlineServer
	{
		public const int RANKED_GAMES_REQUIRED = 20;

		public static OnlineServer Current { get; set; } = new OnlineServer();

		/// <summary>False stands for a server out of reach: sign-ins and requests fail.</summary>
		public bool Reachable = true;
		/// <summary>The current client version; null: the server gives none.</summary>
		public string ClientVersion;
		public readonly List<ServerAccount> Accounts = new List<ServerAccount>();
		public readonly Dictionary<long, ServerGame> Games = new Dictionary<long, ServerGame>();
		public readonly List<Invitation> Invitations = new List<Invitation>();
		public readonly List<Invitation> DeclinedInvitations = new List<Invitation>();
		public readonly Dictionary<int, string> AvatarUrls = new Dictionary<int, string>();
		private readonly List<ServerConnection> m_Connections = new List<ServerConnection>();
		private int m_NextPlayer;
		private long m_NextGame;

		public int OnlinePlayerCount { get { return Accounts.FindAll(a => a.Online).Count; } }

		/// <summary>Adds an account; its ids are given by the server (w_w_w_id = 1000 + id).</summary>
		public Player AddAccount(string aName, string aPassword)
		{
			m_NextPlayer++;
			Player player = new Player { id = m_NextPlayer, w_w_w_id = 1000 + m_NextPlayer, name = aName };
			Accounts.Add(new ServerAccount { Player = player, Password = aPassword });
			return player;
		}

		public ServerAccount AccountOf(Player aPlayer)
		{
			return Accounts.Find(a => a.Player == aPlayer);
		}

		public Player FindPlayer(int aWWWId)
		{
			ServerAccount account = Accounts.Find(a => a.Player.w_w_w_id == aWWWId);
			return account != null ? account.Player : null;
		}

		public void AddFriends(Player aFirst, Player aSecond)
		{
			AccountOf(aFirst).Friends.Add(aSecond);
			AccountOf(aSecond).Friends.Add(aFirst);
		}

		/// <summary>Adds a game with these players in this order; each clock starts at the configuration's timeout and
		/// the first player is the active one.</summary>
		public ServerGame AddGame(GameConfiguration aConfiguration, GameStatus aStatus, params Player[] aPlayers)
		{
			m_NextGame++;
			List<Player> players = new List<Player>(aPlayers);
			ServerGame game = new ServerGame
			{
				Details = new GameDetails { game_id = m_NextGame, configuration = aConfiguration, players = players },
				Status = new StatusReport { game_id = m_NextGame, status = aStatus, players = players },
			};
			foreach (Player player in players)
			{
				AddClock(game, player);
			}
			Games[game.Id] = game;
			if (players.Count > 0)
			{
				SetTurn(game.Id, players[0].id);
			}
			return game;
		}

		/// <summary>Makes aPlayerId the active player; next_player_ids follows the seat order from that player.</summary>
		public void SetTurn(long aGameId, int aPlayerId)
		{
			StatusReport status = Games[aGameId].Status;
			int first = status.players.FindIndex(p => p.id == aPlayerId);
			if (first < 0)
			{
				throw new ArgumentException("player " + aPlayerId + " has no seat in game " + aGameId);
			}
			status.active_player = aPlayerId;
			status.next_player_ids.Clear();
			for (int i = 0; i < status.players.Count; i++)
			{
				status.next_player_ids.Add(status.players[(first + i) % status.players.Count].id);
			}
		}

		/// <summary>Invites aTo to the game (a seat is kept for the guest) and tells aTo's connected clients at once;
		/// a guest not signed in gets it at sign-in.</summary>
		public void Invite(long aGameId, Player aFrom, Player aTo)
		{
			ServerGame game = Games[aGameId];
			if (!game.Status.players.Contains(aTo))
			{
				game.Status.players.Add(aTo);
				AddClock(game, aTo);
			}
			Invitation invitation = new Invitation { GameId = aGameId, From = aFrom, To = aTo };
			Invitations.Add(invitation);
			foreach (ServerConnection connection in m_Connections.FindAll(c => c.Player == aTo))
			{
				connection.RaiseInvitation(Copy(game.Details), aFrom);
			}
		}

		/// <summary>Drops every signed-in client, as a server restart does.</summary>
		public void DisconnectAll()
		{
			foreach (ServerConnection connection in m_Connections.ToArray())
			{
				connection.Disconnect();
			}
		}

		internal Player Authenticate(string aName, string aPassword)
		{
			ServerAccount account = Accounts.Find(a => a.Player.name == aName && a.Password == (aPassword ?? string.Empty));
			return account != null ? account.Player : null;
		}

		internal void Attach(ServerConnection aConnection)
		{
			m_Connections.Add(aConnection);
			AccountOf(aConnection.Player).Online = true;
			foreach (Invitation invitation in Invitations.FindAll(i => i.To == aConnection.Player))
			{
				aConnection.RaiseInvitation(Copy(Games[invitation.GameId].Details), invitation.From);
			}
		}

		internal void Detach(ServerConnection aConnection)
		{
			m_Connections.Remove(aConnection);
			if (!m_Connections.Exists(c => c.Player == aConnection.Player))
			{
				AccountOf(aConnection.Player).Online = false;
			}
		}

		/// <summary>The player's games: those where the player has a seat.</summary>
		internal void GamesOf(Player aPlayer, out List<StatusReport> aReports, out List<GameDetails> aDetails)
		{
			aReports = new List<StatusReport>();
			aDetails = new List<GameDetails>();
			foreach (ServerGame game in Games.Values)
			{
				if (game.Status.players.Contains(aPlayer))
				{
					aReports.Add(Copy(game.Status));
					aDetails.Add(Copy(game.Details));
				}
			}
		}

		/// <summary>The public games waiting for players.</summary>
		internal List<GameDetails> OpenGames()
		{
			List<GameDetails> list = new List<GameDetails>();
			foreach (ServerGame game in Games.Values)
			{
				if (game.Status.status == GameStatus.waiting_for_players && !game.Details.configuration.is_private && game.Details.players.Count > 0)
				{
					list.Add(Copy(game.Details));
				}
			}
			return list;
		}

		internal void Join(ServerConnection aConnection, long aGameId, bool aByInvitation)
		{
			Player player = aConnection.Player;
			ServerGame game;
			Games.TryGetValue(aGameId, out game);
			Invitation invitation = Invitations.Find(i => i.GameId == aGameId && i.To == player);
			JoinError? error = game == null ? JoinError.GameNotFound : game.DenyJoin;
			if (error == null)
			{
				error = aByInvitation ? (invitation == null ? JoinError.NotInvited : (JoinError?)null) : CheckJoin(game, player);
			}
			if (error == null && game.Status.status >= GameStatus.finished)
			{
				error = JoinError.GameOver;
			}
			if (error != null)
			{
				aConnection.RaiseJoinDenied(aGameId, error.Value);
				return;
			}
			Invitations.Remove(invitation);
			if (!game.Status.players.Contains(player))
			{
				game.Status.players.Add(player);
				AddClock(game, player);
			}
			aConnection.GameId = aGameId;
			foreach (ServerConnection connection in m_Connections.FindAll(c => c.GameId == aGameId))
			{
				connection.RaiseLobbyJoined(Copy(game.Details), player);
			}
			if (!game.Details.configuration.is_private && game.Status.players.Count >= game.Details.configuration.max_players)
			{
				StartGame(aGameId);
			}
		}

		/// <summary>Starts the game (a full public lobby starts by itself): the clients in it get their game lists.</summary>
		public void StartGame(long aGameId)
		{
			Games[aGameId].Status.status = GameStatus.in_progress;
			foreach (ServerConnection connection in m_Connections.FindAll(c => c.GameId == aGameId))
			{
				connection.RequestUserGames();
			}
		}

		/// <summary>Adds the accounts and open games a data file lists, one a line (its comments give the columns).</summary>
		public void Load(string aPath)
		{
			foreach (string line in File.ReadAllLines(aPath))
			{
				string[] fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (fields.Length > 0 && fields[0] == "account")
				{
					Player player = AddAccount(fields[1], fields[2]);
					player.karma = int.Parse(fields[3]);
					player.games_played = int.Parse(fields[4]);
				}
				else if (fields.Length > 0 && fields[0] == "game")
				{
					GameConfiguration configuration = new GameConfiguration { name = "{0}'s game", max_players = int.Parse(fields[2]), timeout = int.Parse(fields[3]), min_karma = int.Parse(fields[4]), ranked = fields[5] == "yes", expansions = int.Parse(fields[7]) };
					configuration.game_mode = fields[6] == "yes" ? GameConfiguration.GameMode.ROBOT_HOTSWAP : GameConfiguration.GameMode.NORMAL;
					AddGame(configuration, GameStatus.waiting_for_players, Accounts.Find(a => a.Player.name == fields[1]).Player);
				}
			}
		}

		private static JoinError? CheckJoin(ServerGame aGame, Player aPlayer)
		{
			GameConfiguration configuration = aGame.Details.configuration;
			if (aGame.Status.players.Contains(aPlayer))
			{
				return null;
			}
			if (configuration.is_private)
			{
				return JoinError.NotInvited;
			}
			if (aGame.Status.status != GameStatus.waiting_for_players)
			{
				return JoinError.GameAlreadyStarted;
			}
			if (aGame.Status.players.Count >= configuration.max_players)
			{
				return JoinError.LobbyFull;
			}
			if (configuration.ranked && aPlayer.games_played < RANKED_GAMES_REQUIRED)
			{
				return JoinError.NotEnoughGamesPlayed;
			}
			if (aPlayer.karma < configuration.min_karma)
			{
				return JoinError.NotEnoughKarma;
			}
			if (aPlayer.rank < configuration.min_rank)
			{
				return JoinError.NotEnoughRank;
			}
			return null;
		}

		internal void Decline(ServerConnection aConnection, long aGameId)
		{
			Invitation invitation = Invitations.Find(i => i.GameId == aGameId && i.To == aConnection.Player);
			if (invitation != null)
			{
				Invitations.Remove(invitation);
				DeclinedInvitations.Add(invitation);
			}
		}

		/// <summary>Leaving a public lobby frees the seat; a private or started game keeps it.</summary>
		internal void Leave(ServerConnection aConnection, long aGameId)
		{
			ServerGame game;
			if (!Games.TryGetValue(aGameId, out game))
			{
				return;
			}
			Player player = aConnection.Player;
			aConnection.GameId = -1;
			if (game.Status.status == GameStatus.waiting_for_players && !game.Details.configuration.is_private)
			{
				game.Status.players.Remove(player);
				game.Status.clock.RemoveAll(c => c.player_id == player.id);
			}
			foreach (ServerConnection connection in m_Connections.FindAll(c => c.GameId == aGameId))
			{
				connection.RaiseLobbyLeft(aGameId, player);
			}
		}

		internal void Forfeit(Player aPlayer, long aGameId)
		{
			ServerGame game;
			if (Games.TryGetValue(aGameId, out game) && game.Status.players.Contains(aPlayer) && !game.Status.forfeiters.Contains(aPlayer.id))
			{
				game.Status.forfeiters.Add(aPlayer.id);
				foreach (ServerConnection connection in m_Connections.FindAll(c => c.GameId == aGameId && c.Player != aPlayer))
				{
					connection.RaiseForfeit(aGameId, aPlayer);
				}
			}
		}

		/// <summary>A client now plays this game: the others in it hear that the player joined.</summary>
		internal void SwitchTo(ServerConnection aConnection, long aGameId)
		{
			aConnection.GameId = aGameId;
			ServerGame game;
			if (Games.TryGetValue(aGameId, out game))
			{
				foreach (ServerConnection connection in m_Connections.FindAll(c => c.GameId == aGameId && c != aConnection))
				{
					connection.RaiseLobbyJoined(Copy(game.Details), aConnection.Player);
				}
			}
		}

		/// <summary>Keeps the state the mover sends, gives the turn to the next seat and tells every client in the game
		/// (the mover's as its confirmation).</summary>
		internal void Move(ServerConnection aConnection, long aGameId, string aMove, byte[] aState)
		{
			StatusReport status = Games[aGameId].Status;
			status.game_state = aState;
			SetTurn(aGameId, status.players[(status.players.IndexOf(aConnection.Player) + 1) % status.players.Count].id);
			foreach (ServerConnection connection in m_Connections.FindAll(c => c.GameId == aGameId))
			{
				connection.RaiseMove(aGameId, aConnection.Player, aMove);
			}
		}

		internal void SetClock(long aGameId, int aPlayerId, double aRemaining)
		{
			ServerGame game;
			if (Games.TryGetValue(aGameId, out game))
			{
				PlayerClock entry = game.Status.clock.Find(c => c.player_id == aPlayerId);
				if (entry != null)
				{
					entry.clock.remaining = aRemaining;
				}
			}
		}

		private static void AddClock(ServerGame aGame, Player aPlayer)
		{
			aGame.Status.clock.Add(new PlayerClock { player_id = aPlayer.id, clock = new ClockInfo { remaining = aGame.Details.configuration.timeout } });
		}

		private static GameDetails Copy(GameDetails aDetails)
		{
			return new GameDetails { game_id = aDetails.game_id, configuration = aDetails.configuration, players = new List<Player>(aDetails.players) };
		}

		private static StatusReport Copy(StatusReport aReport)
		{
			return new StatusReport
			{
				game_id = aReport.game_id,
				status = aReport.status,
				players = new List<Player>(aReport.players),
				clock = aReport.clock.ConvertAll(c => new PlayerClock { player_id = c.player_id, clock = new ClockInfo { remaining = c.clock.remaining } }),
				forfeiters = new List<int>(aReport.forfeiters),
				left_players = new List<int>(aReport.left_players),
				active_player = aReport.active_player,
				next_player_ids = new List<int>(aReport.next_player_ids),
				game_state = aReport.game_state,
			};
		}
	}
}
