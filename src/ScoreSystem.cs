using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The players' totals, kept on each player (a resumed game's score carries on).
/// </summary>
public class ScoreSystem
{
	private readonly List<CarcPlayer> m_Players;

	public event Action<CarcPlayer, int> OnScoreChanged;

	public ScoreSystem(List<CarcPlayer> aPlayers)
	{
		m_Players = new List<CarcPlayer>(aPlayers);
	}

	public void AddPoints(CarcPlayer aPlayer, int aPoints)
	{
		aPlayer.Score += aPoints;
		if (OnScoreChanged != null)
			OnScoreChanged(aPlayer, aPlayer.Score);
	}

	public int GetPlayerTotalScore(CarcPlayer aPlayer)
	{
		return m_Players.Contains(aPlayer) ? aPlayer.Score : 0;
	}

	/// <summary>
	/// Every player with the top total: one winner, or several for a tie.
	/// </summary>
	public List<CarcPlayer> GetWinners()
	{
		if (m_Players.Count == 0)
			return new List<CarcPlayer>();
		int best = m_Players.Max(p => p.Score);
		return m_Players.FindAll(p => p.Score == best);
	}

	public void Dispose()
	{
		m_Players.Clear();
		OnScoreChanged = null;
	}
}
