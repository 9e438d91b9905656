/*
 * Fills the panel's text fields from one game configuration in a single call, and each call
 * overwrites every field.
 */
using System;
using System.Collections.Generic;
using com.zenmerix;
using TMPro;
using UnityEngine;

/// <summary>
/// The details panel of an open game: player counts, clock, required karma and rank, ranked or
/// not, and the game's versions.
/// </summary>
public class GameListStat : MonoBehaviour {
	public TextMeshProUGUI m_PlayersText;
	public TextMeshProUGUI m_ClockText;
	public TextMeshProUGUI m_KarmaText;
	public TextMeshProUGUI m_RankText;
	public TextMeshProUGUI m_RankedText;
	public TextMeshProUGUI m_ExpansionsText;

	public void SetGameDetails(GameConfiguration aConfiguration) {
		// The player range is shown as min-max, so 2 and 5 give "2-5".
		m_PlayersText.text = aConfiguration.min_players + "-" + aConfiguration.max_players;
		// The configuration's timeout is read as a number of seconds.
		m_ClockText.text = TimeSpanUtil.GetTimeText(TimeSpan.FromSeconds(aConfiguration.timeout), EPlayerClockTimeFormat.HighestDivisibleMaxIsDays);
		m_KarmaText.text = aConfiguration.min_karma.ToString();
		m_RankText.text = aConfiguration.min_rank.ToString();
		m_RankedText.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, aConfiguration.ranked ? "CARC_UI_GAME_FILTER_YES" : "CARC_UI_GAME_FILTER_NO");
		List<string> versions = new List<string>();
		// Bit i of expansions marks version i, and bits from Last upward are ignored; for example
		// 18 sets bits 1 and 4, giving Abbot and Lakes.
		for (int i = 0; i < (int)EGameVersion.Last; ++i) {
			if ((aConfiguration.expansions & (1 << i)) != 0) {
				ExpansionData data = MonoSingleton<GameManager>.Instance.GetExpansionData((EGameVersion)i);
				// Without expansion data, the version's enum name is shown instead.
				versions.Add(data != null ? LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, data.m_TitleKey) : ((EGameVersion)i).ToString());
			}
		}
		// A configuration with no version bit set leaves the text empty.
		m_ExpansionsText.text = string.Join(", ", versions);
	}
}
