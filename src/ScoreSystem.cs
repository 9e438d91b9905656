using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Each player's total, starting from the score the player brings (a resumed game's).
/// </summary>
public class ScoreSystem
{
	private readonly Dictionary<CarcPlayer, int> m_Totals = new Dictionary<CarcPlayer, int>();

	public event Action<CarcPlayer, int> OnScoreChanged;

	public ScoreSystem(List<CarcPlayer> aPlayers)
	{
		foreach (CarcPlayer player in aPlayers)
			m_Totals[player] = player.Score;
	}

	public void AddPoints(CarcPlayer aPlayer, int aPoints)
	{
		int total;
		m_Totals.TryGetValue(aPlayer, out total);
		total += aPoints;
		m_Totals[aPlayer] = total;
		aPlayer.Score = total;
		if (OnScoreChanged != null)
			OnScoreChanged(aPlayer, total);
	}

	public int GetPlayerTotalScore(CarcPlayer aPlayer)
	{
		int total;
		return m_Totals.TryGetValue(aPlayer, out total) ? total : 0;
	}

	/// <summary>
	/// Every player with the top total: one winner, or several for a tie.
	/// </summary>
	public List<CarcPlayer> GetWinners()
	{
		if (m_Totals.Count == 0)
			return new List<CarcPlayer>();
		int best = m_Totals.Values.Max();
		return m_Totals.Where(t => t.Value == best).Select(t => t.Key).ToList();
	}

	public void Dispose()
	{
		m_Totals.Clear();
		OnScoreChanged = null;
	}
}
