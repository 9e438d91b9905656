using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Achievements unlocked once each; the new ones wait in a queue until the end of the game shows
/// them.
/// </summary>
public class AchievementManager : MonoSingleton<AchievementManager>
{
	public List<AchievementData> m_Achievements = new List<AchievementData>();

	private readonly Queue<AchievementData> m_NewAchievements = new Queue<AchievementData>();

	public bool HasNewAchievement => m_NewAchievements.Count > 0;

	public AchievementData GetFirtsNewAchievement => m_NewAchievements.Count > 0 ? m_NewAchievements.Peek() : null;

	public void RemoveFirtsNewAchievement()
	{
		if (m_NewAchievements.Count > 0)
			m_NewAchievements.Dequeue();
	}

	/// <summary>
	/// Queues the achievement unless it was unlocked before; the unlocked ones are saved with the profile.
	/// </summary>
	public bool Unlock(AchievementData aAchievement)
	{
		IglooSaveGameManager saves = MonoSingleton<IglooSaveGameManager>.Instance;
		if (aAchievement == null || saves.DataProfile.m_UnlockedAchievements.Contains(aAchievement.m_Type))
			return false;
		saves.DataProfile.m_UnlockedAchievements.Add(aAchievement.m_Type);
		saves.SaveProfile();
		m_NewAchievements.Enqueue(aAchievement);
		return true;
	}

	public bool Unlock(EAchievementType aType)
	{
		return Unlock(m_Achievements.Find(a => a.m_Type == aType));
	}

	/// <summary>
	/// For a person playing at this device: a first game, a first victory, a hundred points.
	/// </summary>
	public void OnGameEnded(List<CarcPlayer> aPlayers, List<CarcPlayer> aWinners)
	{
		List<CarcPlayer> mine = aPlayers.Where(p => p.IsMe()).ToList();
		if (mine.Count == 0)
			return;
		Unlock(EAchievementType.FirstGame);
		if (mine.Exists(aWinners.Contains))
			Unlock(EAchievementType.FirstVictory);
		if (mine.Exists(p => p.Score >= 100))
			Unlock(EAchievementType.HundredPoints);
	}
}
