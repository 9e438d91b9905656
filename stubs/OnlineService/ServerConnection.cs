// Stand-in for the online service's client connection: requests go to the in-memory server, answers come through the events on Poll().
using System;
using System.Collections.Generic;
using com.zenmerix;
using com.zenmerix.async;
using com.zenmerix.server;

namespace NordadexDigital.PlayReal.Plugin.Network
{
	public enum ConnectionState { Disconnected, Connecting, Connected, Authenticated }

	public enum LoginError { None, ServerUnreachable, BadCredentials }

	public class ServerConnection
	{
		private readonly Queue<Action> m_Answers = new Queue<Action>();
		private OnlineServer m_Server;
		private int m_Session;

		public ConnectionState ConnectionState { get; private set; }
		public Player Player { get; private set; }
		/// <summary>The game (lobby or match) this connection is in on the server, -1 for none.</summary>
		public long GameId { get; internal set; } = -1;

		public event Action<LoginError, Player> LoginEvent;
		public event Action DisconnectedEvent;
		public event Action<PlayerInfoRequest> PlayerInfoEvent;
		public event Action<LobbyPlayerInfoRequest> LobbyPlayerInfoEvent;
		public event Action<List<StatusReport>, List<GameDetails>> UserGamesEvent;
		public event Action<List<GameDetails>> LobbyGamesEvent;
		public event Action<int> OnlineCountEvent;
		public event Action<List<Player>> FriendsEvent;
		public event Action<GameDetails, Player> LobbyJoinedEvent;
		public event Action<LobbyJoinDeniedRequest> LobbyJoinDeniedEvent;
		public event Action<long, Player> LobbyLeftEvent;
		public event Action<GameDetails, Player> InvitationEvent;
		public event Action<int, string> AvatarUrlEvent;
		public event Action<long, Player> ForfeitEvent;
		/// <summary>A move (the mover's text) in the game this client is in.</summary>
		public event Action<long, Player, string> MoveEvent;
		/// <summary>The server's current client version; null when the server cannot be reached.</summary>
		public event Action<string> VersionEvent;

		/// <summary>Delivers the answers queued so far.</summary>
		public void Poll()
		{
			for (int n = m_Answers.Count; n > 0 && m_Answers.Count > 0; n--)
			{
				m_Answers.Dequeue()();
			}
		}

		/// <summary>Queues an answer; one of the session is dropped when the connection is lost before delivery.</summary>
		internal void Push(Action aAnswer, bool aSessionBound = true)
		{
			int session = m_Session;
			m_Answers.Enqueue(() => { if (!aSessionBound || session == m_Session) aAnswer(); });
		}

		public void Connect(string aName, string aPassword)
		{
			if (ConnectionState != ConnectionState.Disconnected)
			{
				return;
			}
			ConnectionState = ConnectionState.Connecting;
			m_Session++;
			OnlineServer server = Reach();
			Player player = server != null ? server.Authenticate(aName, aPassword) : null;
			LoginError error = server == null ? LoginError.ServerUnreachable : (player == null ? LoginError.BadCredentials : LoginError.None);
			Push(() =>
			{
				if (error != LoginError.None)
				{
					ConnectionState = ConnectionState.Disconnected;
					LoginEvent?.Invoke(error, null);
					return;
				}
				m_Server = server;
				Player = player;
				ConnectionState = ConnectionState.Authenticated;
				LoginEvent?.Invoke(error, player);
				server.Attach(this);
			});
		}

		public void Disconnect()
		{
			if (ConnectionState == ConnectionState.Disconnected)
			{
				return;
			}
			if (m_Server != null)
			{
				m_Server.Detach(this);
			}
			m_Server = null;
			Player = null;
			GameId = -1;
			ConnectionState = ConnectionState.Disconnected;
			m_Session++;
			Push(() => DisconnectedEvent?.Invoke(), false);
		}

		public void AskPlayerInfoRequest(int aWWWId)
		{
			OnlineServer server = Reach();
			if (server != null)
			{
				Player player = server.FindPlayer(aWWWId);
				Push(() => PlayerInfoEvent?.Invoke(new PlayerInfoRequest { player = player }), false);
			}
		}

		public void RequestClientVersion()
		{
			OnlineServer server = Reach();
			string version = server != null ? server.ClientVersion : null;
			Push(() => VersionEvent?.Invoke(version), false);
		}

		public void RequestUserGames()
		{
			if (Online())
			{
				List<StatusReport> reports;
				List<GameDetails> details;
				m_Server.GamesOf(Player, out reports, out details);
				Push(() => UserGamesEvent?.Invoke(reports, details));
			}
		}

		public void RequestLobbyGames()
		{
			if (Online())
			{
				List<GameDetails> games = m_Server.OpenGames();
				Push(() => LobbyGamesEvent?.Invoke(games));
			}
		}

		public void RequestOnlineCount()
		{
			if (Online())
			{
				int count = m_Server.OnlinePlayerCount;
				Push(() => OnlineCountEvent?.Invoke(count));
			}
		}

		public void RequestFriends()
		{
			if (Online())
			{
				List<Player> friends = new List<Player>(m_Server.AccountOf(Player).Friends);
				Push(() => FriendsEvent?.Invoke(friends));
			}
		}

		public void RequestAvatarUrl(int aWWWId)
		{
			if (Online())
			{
				string url;
				m_Server.AvatarUrls.TryGetValue(aWWWId, out url);
				Push(() => AvatarUrlEvent?.Invoke(aWWWId, url));
			}
		}

		public void JoinLobby(long aGameId)
		{
			if (Online()) m_Server.Join(this, aGameId, false);
		}

		public void AcceptInvitation(long aGameId)
		{
			if (Online()) m_Server.Join(this, aGameId, true);
		}

		public void DeclineInvitation(long aGameId)
		{
			if (Online()) m_Server.Decline(this, aGameId);
		}

		public void LeaveLobby(long aGameId)
		{
			if (Online()) m_Server.Leave(this, aGameId);
		}

		/// <summary>Tells the server which game this client now plays; the others in it hear that the player joined.</summary>
		public void SwitchedToGameRequest(long aGameId)
		{
			if (Online()) m_Server.SwitchTo(this, aGameId);
		}

		public void Forfeit(long aGameId)
		{
			if (Online()) m_Server.Forfeit(Player, aGameId);
		}

		/// <summary>Sends this player's remaining clock time (seconds) in the game.</summary>
		public void UpdateClock(long aGameId, double aRemaining)
		{
			if (Online()) m_Server.SetClock(aGameId, Player.id, aRemaining);
		}

		/// <summary>Sends this player's move with the game state after it; the server keeps the state.</summary>
		public void SendMove(long aGameId, string aMove, byte[] aState)
		{
			if (Online()) m_Server.Move(this, aGameId, aMove, aState);
		}

		internal void RaiseLobbyJoined(GameDetails aDetails, Player aPlayer)
		{
			Push(() =>
			{
				LobbyJoinedEvent?.Invoke(aDetails, aPlayer);
				LobbyPlayerInfoEvent?.Invoke(new LobbyPlayerInfoRequest { game_id = aDetails.game_id, player = aPlayer });
			});
		}

		internal void RaiseJoinDenied(long aGameId, LobbyJoinDeniedRequest.JoinError aError)
		{
			Push(() => LobbyJoinDeniedEvent?.Invoke(new LobbyJoinDeniedRequest { game_id = aGameId, error = aError }));
		}

		internal void RaiseLobbyLeft(long aGameId, Player aPlayer)
		{
			Push(() => LobbyLeftEvent?.Invoke(aGameId, aPlayer));
		}

		internal void RaiseForfeit(long aGameId, Player aPlayer)
		{
			Push(() => ForfeitEvent?.Invoke(aGameId, aPlayer));
		}

		internal void RaiseMove(long aGameId, Player aPlayer, string aMove)
		{
			Push(() => MoveEvent?.Invoke(aGameId, aPlayer, aMove));
		}

		internal void RaiseInvitation(GameDetails aDetails, Player aFrom)
		{
			Push(() => InvitationEvent?.Invoke(aDetails, aFrom));
		}

		private static OnlineServer Reach()
		{
			OnlineServer server = OnlineServer.Current;
			return server != null && server.Reachable ? server : null;
		}

		/// <summary>False when not signed in; a server gone out of reach drops the connection.</summary>
		private bool Online()
		{
			if (ConnectionState != ConnectionState.Authenticated)
			{
				return false;
			}
			if (m_Server != Reach())
			{
				Disconnect();
				return false;
			}
			return true;
		}
	}
}
