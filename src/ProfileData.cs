using System.Collections.Generic;

/// <summary>
/// The player's profile as saved; the rate-my-app fields drive the rate prompt at boot.
/// </summary>
[System.Serializable]
public class ProfileData {
	public int m_FavoriteColor;
	public int m_GamePlayed;
	public bool m_IsLastGameWon;
	public bool m_ShouldRatePopupBeShown = true;
	public bool m_ShouldRatePopupBeShownLater;
	public int m_NbGamesPlayedLastTimeRatePopupShown;
	/// <summary>DateTime.ToBinary of the last prompt.</summary>
	public long m_LastTimeRatePopupDisplayed;
	public List<EAchievementType> m_UnlockedAchievements = new List<EAchievementType>();
}
