/*
 * Keeps a game's online players keyed by slot index and finds them by local id or online id; each
 * lookup scans every player and returns the first match, or null.
 */
using System.Collections.Generic;
using com.zenmerix;

/// <summary>
/// What the online manager needs of a game: its players by slot and whether it is online or
/// private.
/// </summary>
public class NordadexGameInfo
{
	private readonly Dictionary<int, NordadexPlayer> m_PlayersBySlotIndex = new Dictionary<int, NordadexPlayer>();

	public Dictionary<int, NordadexPlayer> PlayersBySlotIndex => m_PlayersBySlotIndex;

	public bool IsOnline { get; set; }
	public bool IsPrivate { get; set; }

	public int PlayerCount => m_PlayersBySlotIndex.Count;

	/// <summary>
	/// The signed-in account, or null.
	/// </summary>
	public static Player GetMyOnlinePlayerAccount()
	{
		NordadexManager manager = MonoSingleton<NordadexManager>.Instance;
		// Null while the online manager or its DOW manager is not live, so callers get no account
		// rather than an exception.
		return manager != null && manager.DowManager != null ? manager.DowManager.GetMyPlayer() : null;
	}

	public NordadexPlayer GetPlayerByLocalId(int aLocalId)
	{
		foreach (NordadexPlayer player in m_PlayersBySlotIndex.Values)
		{
			if (player.LocalPlayerID == aLocalId)
				return player;
		}
		return null;
	}

	public Player GetDowPlayerByWWWId(int aWWWId)
	{
		foreach (NordadexPlayer player in m_PlayersBySlotIndex.Values)
		{
			// A match without a DOW player is skipped and the scan goes on.
			if (player.WWWPlayerID == aWWWId && player.DOWPlayer != null)
				return player.DOWPlayer;
		}
		return null;
	}

	public bool IsMyPlayer(Player aPlayer)
	{
		Player me = GetMyOnlinePlayerAccount();
		// The same account means equal w_w_w_id; a null on either side is never mine.
		return aPlayer != null && me != null && aPlayer.w_w_w_id == me.w_w_w_id;
	}

	public bool IsAnyoneFriend(List<Player> aPlayers)
	{
		NordadexManager manager = MonoSingleton<NordadexManager>.Instance;
		if (aPlayers == null || manager == null || manager.DowManager == null)
			return false;
		return aPlayers.Exists(p => p != null && manager.DowManager.IsFriend(p));
	}
}
