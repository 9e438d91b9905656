/*
 * Turns game and menu moments into named analytics events, each built by Send from alternating
 * name and value arguments. Match and gameplay timers use Time.time in seconds, with -1 meaning no
 * timer is running, so MatchStart must come before MatchStop for a nonzero duration. Online state,
 * player count and score are read from GameManager when it exists, falling back to false, zero or
 * null.
 */
using System;
using System.Collections.Generic;
using Analytics;
using UnityEngine;

/// <summary>
/// Sends each call as one event to the analytics service.
/// </summary>
public class AmplitudeManager : MonoSingleton<AmplitudeManager> {
	private bool m_ShopItemPurchaseConfirmedFirstParty;
	/// <summary>
	/// -1 means no match is running; MatchStop then reports a duration of 0.
	/// </summary>
	private float m_MatchStartTime = -1f;
	private float m_GamePlayStartTime = -1f;
	private float m_GamePlaySeconds;

	public bool ShopItemPurchaseConfirmedFirstParty {
		get { return m_ShopItemPurchaseConfirmedFirstParty; }
		set {
			m_ShopItemPurchaseConfirmedFirstParty = value;
			Send("shop_item_purchase_confirmed_first_party", "confirmed", value);
		}
	}

	/// <summary>
	/// aFrom and aTo are an EScreen or an AmplitudeScreen.
	/// </summary>
	public void ScreenDisplay(AmplitudeContext aContext, Enum aFrom, Enum aTo, AmplitudeNavAction aNavAction, AmplitudeOtherAction aOtherAction) {
		Send("screen_display", "context", aContext, "from", aFrom, "to", aTo, "nav_action", aNavAction, "other_action", aOtherAction);
	}

	public void MatchStart() {
		m_MatchStartTime = Time.time;
		Send("match_start", "online", IsOnlineGame(), "players", PlayerCount());
	}

	public void MatchStop(AmplitudeEndGameReason aReason) {
		// Started at 12.5 s and stopped at 100 s gives 87.5 s; a second stop with no new start
		// gives 0.
		float duration = m_MatchStartTime >= 0f ? Time.time - m_MatchStartTime : 0f;
		m_MatchStartTime = -1f;
		Send("match_stop", "reason", aReason, "online", IsOnlineGame(), "duration_seconds", duration);
	}

	/// <summary>
	/// true starts timing gameplay, false adds the time since the start to the session total.
	/// </summary>
	public void UpdateTimeSessionGamePlay(bool aPlaying) {
		// A second true while timing keeps the first start, and a false while not timing adds
		// nothing; true at 10 s then false at 70 s adds 60 to the total.
		if (aPlaying && m_GamePlayStartTime < 0f) {
			m_GamePlayStartTime = Time.time;
		} else if (!aPlaying && m_GamePlayStartTime >= 0f) {
			m_GamePlaySeconds += Time.time - m_GamePlayStartTime;
			m_GamePlayStartTime = -1f;
		}
		// Sent on every call, even when the timing state did not change.
		Send("gameplay_session", "playing", aPlaying, "total_seconds", m_GamePlaySeconds);
	}

	public void AchievementUnlock(EAchievementType aAchievementType) {
		Send("achievement_unlock", "achievement", aAchievementType);
	}

	/// <summary>
	/// Reports the local player's total score of the current game.
	/// </summary>
	public void PlayerScore() {
		object score = null;
		// If several players pass IsMeReally, the last one in the list gives the score; with none,
		// null is sent.
		if (MonoSingleton<GameManager>.IsInstantiated && GameManager.Instance.Game != null && GameManager.Instance.Game.ScoreSystem != null) {
			foreach (CarcPlayer player in GameManager.Instance.GameInfo.Players) {
				if (player.IsMeReally()) {
					score = GameManager.Instance.Game.ScoreSystem.GetPlayerTotalScore(player);
				}
			}
		}
		Send("player_score", "score", score, "players", PlayerCount());
	}

	public void ShopStart(AmplitudeShopEntryPoint aEntryPoint, EGameVersion aItem) {
		Send("shop_start", "entry_point", aEntryPoint, "item", aItem);
	}

	private static bool IsOnlineGame() {
		return MonoSingleton<GameManager>.IsInstantiated && GameManager.Instance.GameInfo != null && GameManager.Instance.GameInfo.IsOnline;
	}

	private static int PlayerCount() {
		if (!MonoSingleton<GameManager>.IsInstantiated || GameManager.Instance.GameInfo == null) {
			return 0;
		}
		return GameManager.Instance.GameInfo.PlayerCount;
	}

	/// <summary>
	/// aKeyValues alternates property names and values; enum values are sent by name.
	/// </summary>
	private static void Send(string aEvent, params object[] aKeyValues) {
		Dictionary<string, object> properties = new Dictionary<string, object>();
		// The i + 1 bound drops a trailing name with no value; a repeated name keeps its last
		// value, and each name must be a string or the cast throws.
		for (int i = 0; i + 1 < aKeyValues.Length; i += 2) {
			object value = aKeyValues[i + 1];
			properties[(string)aKeyValues[i]] = value is Enum ? value.ToString() : value;
		}
		AnalyticsService.LogEvent(aEvent, properties);
		if (ApplicationManager.useDebugLog) {Debug.Log("AmplitudeManager " + aEvent);}
	}
}
