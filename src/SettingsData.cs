[System.Serializable]
public class SettingsData {
	/// <summary>True once the first-run tutorial offer was shown.</summary>
	public bool m_FTUE;
	public bool m_FullInGameAnim = true;
}
