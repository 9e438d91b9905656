/*
 * Serializable settings owned by ApplicationManager; UseDebugLog is read through
 * ApplicationManager.useDebugLog to gate debug logging across managers and screens.
 */
using UnityEngine;

[System.Serializable]
public class ApplicationConfiguration {
	public bool UseDebugLog;
	public bool UseDebugLogDeep;
	[Tooltip("Offer the tutorial at the first start")]
	public bool UseFTUEPopup = true;
	[Tooltip("Fraction of a player's total time under which the clock counts as low")]
	public float m_PercentLowClock = 0.1f;
	public RateMyAppConfiguration RateMyAppConfig = new RateMyAppConfiguration();
}
