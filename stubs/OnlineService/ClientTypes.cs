// Stand-in for the online service's client: the player and game descriptions its server sends.
using System.Collections.Generic;

namespace com.zenmerix
{
	public class AvatarInfo
	{
		public string image;
		public string location;
		public int id;
	}

	public class Player
	{
		public int w_w_w_id;
		public int id;
		public string name;
		public int karma;
		public int rank;
		public int games_played;
		public AvatarInfo avatar = new AvatarInfo();
	}

	public interface IGameDetails
	{
		long game_id { get; }
		GameConfiguration configuration { get; }
		List<Player> players { get; }
	}

	public class GameDetails : IGameDetails
	{
		public long game_id { get; set; }
		public GameConfiguration configuration { get; set; }
		public List<Player> players { get; set; } = new List<Player>();
	}

	public class GameConfiguration
	{
		public enum GameMode { NORMAL, ROBOT_HOTSWAP }

		public GameMode game_mode;
		public string name;
		public int min_players = 2;
		public int max_players = 2;
		/// <summary>Seconds on each player's clock.</summary>
		public int timeout;
		public int min_karma;
		public int min_rank;
		public bool ranked;
		public bool is_private;
		/// <summary>Bit mask of the game versions the game uses (bit index = the version's int).</summary>
		public int expansions;
		public int options;
	}
}

namespace com.zenmerix.async
{
	public enum GameStatus { waiting_for_players, in_progress, finished, finished_confirmed, canceled }

	public class ClockInfo
	{
		/// <summary>Seconds left.</summary>
		public double remaining;
	}

	public class PlayerClock
	{
		public int player_id;
		public ClockInfo clock = new ClockInfo();
	}

	public class StatusReport
	{
		public long game_id;
		public GameStatus status;
		public List<Player> players = new List<Player>();
		public List<PlayerClock> clock = new List<PlayerClock>();
		public List<int> forfeiters = new List<int>();
		public List<int> left_players = new List<int>();
		public int active_player;
		/// <summary>Player ids in playing order, starting with the active player.</summary>
		public List<int> next_player_ids = new List<int>();
		/// <summary>The game state its players last sent (UTF-8 save text), null before the first move.</summary>
		public byte[] game_state;
	}

	public class LobbyJoinDeniedRequest
	{
		public enum JoinError { GameNotFound, GameOver, GameAlreadyStarted, LobbyFull, NotInvited, NotEnoughGamesPlayed, NotEnoughKarma, NotEnoughRank }

		public long game_id;
		public JoinError error;
	}

	public class PlayerInfoRequest
	{
		public Player player;
	}

	public class LobbyPlayerInfoRequest
	{
		public long game_id;
		public Player player;
	}
}
