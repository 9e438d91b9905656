/*
 * Keeps one seat's agent, colour, meeple supply and time clock, and raises events when the agent,
 * the colour or a meeple count changes. Both constructors go through Init, which computes the
 * supply while GameInfo is still null, so only followers count until CarcGameInfo.AddPlayer sets
 * GameInfo and calls InitialiseMeepleLeftDic again. TakeMeeple and ReturnMeepleToPlayer move one
 * meeple at a time and report the new count. The clock does nothing until SetClock gives it a
 * positive total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zenmerix;
using UnityEngine;

/// <summary>
/// A player of a game: agent, colour, meeples, score and, online, the clock.
/// </summary>
public class CarcPlayer : NordadexPlayer
{
	private Agent m_Agent;
	private Color m_PlayerColor;
	/// <summary>
	/// Zero means no time limit; ClockArmed and DecreaseClock test it.
	/// </summary>
	private double m_TotalSeconds;
	private double m_RemainingSeconds;

	public CarcGameInfo GameInfo { get; set; }
	public int SlotIndex { get; set; }
	public int Score { get; set; }
	/// <summary>
	/// Any colour assignment sets this, so CarcGameInfo.AddPlayer keeps a colour given before the
	/// player takes a seat.
	/// </summary>
	public bool HasColor { get; private set; }
	public Dictionary<EMeepleType, int> MeeplesLeft { get; private set; }
	public List<MeepleData> MeeplesOnBoard { get; private set; }

	public event Action<EMeepleType, int> OnMeepleNumberCountChanged;
	public event Action<EPlayerType> OnAgentChanged;
	public event Action OnPlayerColorChanged;

	/// <summary>
	/// An online account's player: a human agent plays it and its presence starts as Present.
	/// </summary>
	public CarcPlayer(Player aPlayer)
	{
		LocalPlayerID = aPlayer.id;
		WWWPlayerID = aPlayer.w_w_w_id;
		Name = aPlayer.name;
		DOWPlayer = aPlayer;
		m_Agent = new HumanAgent();
		Init(EPlayerPresence.Present);
	}

	public CarcPlayer(string aName, int aLocalId, Agent aAgent)
	{
		LocalPlayerID = aLocalId;
		Name = aName;
		m_Agent = aAgent;
		Init(EPlayerPresence.InGame);
	}

	/// <summary>
	/// MeeplesOnBoard must exist before InitialiseMeepleLeftDic, which counts it.
	/// </summary>
	private void Init(EPlayerPresence aPresence)
	{
		MeeplesLeft = new Dictionary<EMeepleType, int>();
		MeeplesOnBoard = new List<MeepleData>();
		Presence = aPresence;
		InitialiseMeepleLeftDic();
	}

	public Agent Agent
	{
		get { return m_Agent; }
		set
		{
			// Assigning the same agent again raises nothing; a null agent is stored without an
			// event.
			if (m_Agent == value)
				return;
			m_Agent = value;
			if (value != null && OnAgentChanged != null)
				OnAgentChanged(value.PlayerType);
		}
	}

	public Color PlayerColor
	{
		get { return m_PlayerColor; }
		set
		{
			m_PlayerColor = value;
			HasColor = true;
			if (OnPlayerColorChanged != null)
				OnPlayerColorChanged();
		}
	}

	/// <summary>
	/// Each type's supply: the game's count (expansion types only with their version) less the
	/// meeples of that type this player has on the board.
	/// </summary>
	public void InitialiseMeepleLeftDic()
	{
		MaskFlag versions = GameInfo != null ? GameInfo.GameVersions : null;
		SetMeepleMax(EMeepleType.Follower, GameManager.MAX_MEEPLE_FOLLOWER_COUNT, true);
		SetMeepleMax(EMeepleType.Abbot, GameManager.MAX_MEEPLE_ABBOT_COUNT, versions != null && versions.HasFlag((int)EGameVersion.Abbot));
		SetMeepleMax(EMeepleType.BigFollower, GameManager.MAX_MEEPLE_BIG_FOLLOWER_COUNT, versions != null && versions.HasFlag((int)EGameVersion.BigMeeple));
		bool farmers = versions != null && versions.HasFlag((int)EGameVersion.FarmersAndPigs);
		SetMeepleMax(EMeepleType.Builder, GameManager.MAX_MEEPLE_BUILDER_COUNT, farmers);
		SetMeepleMax(EMeepleType.Pig, GameManager.MAX_MEEPLE_PIG_COUNT, farmers);
	}

	/// <summary>
	/// Example: if the maximum were 7 with 2 of that type on the board, 5 are left; Math.Max gives
	/// 0 rather than a negative count when more are on the board than the maximum.
	/// </summary>
	private void SetMeepleMax(EMeepleType aType, int aMax, bool aInGame)
	{
		MeeplesLeft[aType] = aInGame ? Math.Max(0, aMax - MeeplesOnBoard.Count(m => m.Type == aType)) : 0;
	}

	/// <summary>
	/// Fails without any change when the type has no entry or none are left; it does not add to
	/// MeeplesOnBoard.
	/// </summary>
	public bool TakeMeeple(EMeepleType aType)
	{
		int left;
		if (!MeeplesLeft.TryGetValue(aType, out left) || left <= 0)
			return false;
		MeeplesLeft[aType] = left - 1;
		RaiseMeepleCount(aType);
		return true;
	}

	public void ReturnMeepleToPlayer(MeepleData aMeeple)
	{
		MeeplesOnBoard.Remove(aMeeple);
		aMeeple.IsOnBoard = false;
		int left;
		// A type with no entry counts as 0 here, so its count becomes 1.
		MeeplesLeft.TryGetValue(aMeeple.Type, out left);
		MeeplesLeft[aMeeple.Type] = left + 1;
		RaiseMeepleCount(aMeeple.Type);
	}

	private void RaiseMeepleCount(EMeepleType aType)
	{
		if (OnMeepleNumberCountChanged != null)
			OnMeepleNumberCountChanged(aType, MeeplesLeft[aType]);
	}

	/// <summary>
	/// A human at this device: locally any human, online only my account's player.
	/// </summary>
	public bool IsMe()
	{
		if (Agent == null || Agent.PlayerType != EPlayerType.Human)
			return false;
		return GameInfo == null || !GameInfo.IsOnline || IsMeReally();
	}

	/// <summary>
	/// The player of my online account; a player with no account is me when a human plays it here.
	/// </summary>
	public bool IsMeReally()
	{
		// -1 marks a player with no online account.
		if (WWWPlayerID == -1)
			return Agent != null && Agent.PlayerType == EPlayerType.Human;
		Player me = NordadexGameInfo.GetMyOnlinePlayerAccount();
		return me != null && WWWPlayerID == me.w_w_w_id;
	}

	public void SetClock(double aTotalSeconds, double aRemainingSeconds)
	{
		m_TotalSeconds = aTotalSeconds;
		m_RemainingSeconds = aRemainingSeconds;
	}

	public void DecreaseClock(float aSeconds)
	{
		// An armed clock stops at zero, so 0.3 s remaining less a 0.5 s frame gives 0.
		if (ClockArmed())
			m_RemainingSeconds = Math.Max(0d, m_RemainingSeconds - aSeconds);
	}

	/// <summary>
	/// The clock counts only in a game with a time limit.
	/// </summary>
	public bool ClockArmed()
	{
		return m_TotalSeconds > 0d;
	}

	public TimeSpan GetRemainingTime()
	{
		return TimeSpan.FromSeconds(Math.Max(0d, m_RemainingSeconds));
	}

	public TimeSpan GetGameTotalTime()
	{
		return TimeSpan.FromSeconds(m_TotalSeconds);
	}

	public string GetRemainingTimeText()
	{
		GameManager manager = MonoSingleton<GameManager>.Instance;
		// When Instance is null, the enum's default format is used.
		return TimeSpanUtil.GetTimeText(GetRemainingTime(), manager != null ? manager.m_DefaultPlayerClockFormat : default(EPlayerClockTimeFormat));
	}
}
