using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.zenmerix;
using UnityEngine;

/// <summary>
/// The game being set up or played: players by slot, versions, options and the game state.
/// </summary>
public class CarcGameInfo : NordadexGameInfo
{
	private bool m_IsTutorial;

	public string Owner { get; private set; }
	public MaskFlag GameVersions { get; private set; }
	public GameOptions GameOptions { get; private set; }
	public CarcGameState CarcGameState { get; private set; }
	/// <summary>A game state received as bytes (UTF-8 save text); CheckFillGameStateFromBinary reads it once.</summary>
	public byte[] GameStateBinary { get; set; }

	public GameState GameState => CarcGameState;

	public CarcGameInfo(string aOwner)
	{
		Reset(aOwner);
	}

	public void Reset(string aOwner)
	{
		Owner = aOwner;
		Reset();
	}

	/// <summary>
	/// Back to an empty local game of the base version.
	/// </summary>
	public void Reset()
	{
		PlayersBySlotIndex.Clear();
		IsOnline = false;
		IsPrivate = false;
		m_IsTutorial = false;
		GameVersions = new MaskFlag();
		GameVersions.AddFlag((int)EGameVersion.Base);
		GameOptions = new GameOptions();
		CarcGameState = new CarcGameState(this);
		GameStateBinary = null;
	}

	public List<CarcPlayer> Players => PlayersBySlotIndex.OrderBy(p => p.Key).Select(p => (CarcPlayer)p.Value).ToList();

	public void AddPlayer(CarcPlayer aPlayer)
	{
		int slot = 0;
		while (PlayersBySlotIndex.ContainsKey(slot))
			slot++;
		AddPlayer(aPlayer, slot);
	}

	/// <summary>
	/// A player without a colour takes the slot's colour; with a time limit its clock is set full.
	/// </summary>
	public void AddPlayer(CarcPlayer aPlayer, int aSlot)
	{
		PlayersBySlotIndex[aSlot] = aPlayer;
		aPlayer.SlotIndex = aSlot;
		aPlayer.GameInfo = this;
		GameManager manager = MonoSingleton<GameManager>.IsInstantiated ? MonoSingleton<GameManager>.Instance : null;
		if (!aPlayer.HasColor && manager != null && manager.m_PlayerColor != null && manager.m_PlayerColor.Length > 0)
			aPlayer.PlayerColor = manager.m_PlayerColor[aSlot % manager.m_PlayerColor.Length];
		if (GameOptions.TimeoutSeconds > 0d && !aPlayer.ClockArmed())
			aPlayer.SetClock(GameOptions.TimeoutSeconds, GameOptions.TimeoutSeconds);
		aPlayer.InitialiseMeepleLeftDic();
	}

	/// <summary>
	/// The player whose turn it is: turns go round the slots in order.
	/// </summary>
	public CarcPlayer CurrentPlayer
	{
		get
		{
			List<CarcPlayer> players = Players;
			return players.Count == 0 ? null : players[CarcGameState.TurnPlayed % players.Count];
		}
	}

	public CarcPlayer GetMyOnlinePlayer()
	{
		Player me = GetMyOnlinePlayerAccount();
		if (me == null)
			return null;
		return Players.Find(p => p.WWWPlayerID != -1 && p.WWWPlayerID == me.w_w_w_id);
	}

	public bool IsTutorial()
	{
		return m_IsTutorial;
	}

	public void SetIsTutorial(bool aIsTutorial)
	{
		m_IsTutorial = aIsTutorial;
	}

	/// <summary>
	/// Takes the versions of a game to join; the base version is always in.
	/// </summary>
	public void SetExpansion(MaskFlag aVersions)
	{
		GameVersions.FlagValue = aVersions.FlagValue;
		GameVersions.AddFlag((int)EGameVersion.Base);
		foreach (CarcPlayer player in Players)
			player.InitialiseMeepleLeftDic();
	}

	public void SetOption(GameOptions aOptions)
	{
		GameOptions = aOptions ?? new GameOptions();
	}

	public CarcGameConfigurationData ExtractGameData(GameConfiguration aConfiguration)
	{
		CarcGameConfigurationData data = new CarcGameConfigurationData();
		data.GameVersions.FlagValue = aConfiguration.expansions;
		data.GameOptions.GameMode = aConfiguration.game_mode;
		data.GameOptions.TimeoutSeconds = aConfiguration.timeout;
		data.GameOptions.MinPlayers = aConfiguration.min_players;
		data.GameOptions.MaxPlayers = aConfiguration.max_players;
		data.GameOptions.Ranked = aConfiguration.ranked;
		return data;
	}

	/// <summary>
	/// Online, the current player's clock runs down with the unscaled frame time once the game
	/// has started.
	/// </summary>
	public void DecreaseClock()
	{
		if (!IsOnline || !CarcGameState.IsStarted)
			return;
		CarcPlayer current = CurrentPlayer;
		if (current != null)
			current.DecreaseClock(Time.unscaledDeltaTime);
	}

	public void FillGameStateFromData(string aData)
	{
		if (!string.IsNullOrEmpty(aData))
			CarcGameState.Load(aData);
	}

	public void CheckFillGameStateFromBinary()
	{
		if (GameStateBinary == null || GameStateBinary.Length == 0)
			return;
		string data = Encoding.UTF8.GetString(GameStateBinary);
		GameStateBinary = null;
		FillGameStateFromData(data);
	}
}
