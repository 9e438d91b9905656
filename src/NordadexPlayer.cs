using System;
using com.zenmerix;

/// <summary>
/// A player as the online service knows it: ids, name, account and presence.
/// </summary>
public class NordadexPlayer
{
	private EPlayerPresence m_Presence;

	public int LocalPlayerID { get; set; }
	/// <summary>The online account id, -1 when there is none.</summary>
	public int WWWPlayerID { get; set; }
	public string Name { get; set; }
	public Player DOWPlayer { get; set; }

	public event Action<int> OnPlayerPresenceChangedInGame;
	public event Action<int> OnPlayerPresenceChangedPresent;
	public event Action<int> OnPlayerPresenceChangedAbsent;

	public NordadexPlayer()
	{
		WWWPlayerID = -1;
	}

	/// <summary>
	/// Every set raises the event of the new presence with the local player id.
	/// </summary>
	public EPlayerPresence Presence
	{
		get { return m_Presence; }
		set
		{
			m_Presence = value;
			Action<int> handler = value == EPlayerPresence.InGame ? OnPlayerPresenceChangedInGame
				: value == EPlayerPresence.Present ? OnPlayerPresenceChangedPresent : OnPlayerPresenceChangedAbsent;
			if (handler != null)
				handler(LocalPlayerID);
		}
	}
}
