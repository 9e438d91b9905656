using System.Collections.Generic;
using System.Linq;
using TMPro;

/// <summary>
/// A new local game: this device's player and the medium robots added (up to
/// GameManager.MAX_PLAYERS players), with the bought expansions switched on; Play loads it.
/// </summary>
public class LocalMenuScreen : CreateGameScreen2 {
	public TextMeshProUGUI m_PlayersText;

	private readonly List<CarcPlayer> m_Players = new List<CarcPlayer> { new CarcPlayer(LoginPopup.AccountName, 0, new HumanAgent()) };
	private readonly MaskFlag m_Versions = new MaskFlag();

	void Start() {
		ShowPlayers();
	}

	public void OnAddRobotClick() {
		if (m_Players.Count < GameManager.MAX_PLAYERS) {
			m_Players.Add(new CarcPlayer("Robot " + m_Players.Count, m_Players.Count, new AIAgent(EAILevel.Medium)));
			ShowPlayers();
		}
	}

	public override void OnSelectExpansion(EGameVersion aExpansion, bool aSelected) {
		if (aSelected) {
			m_Versions.AddFlag((int)aExpansion);
		} else {
			m_Versions.RemoveFlag((int)aExpansion);
		}
		base.OnSelectExpansion(aExpansion, aSelected);
	}

	/// <summary>
	/// The local game info from the last resume is cleared, so the new game neither loads that
	/// save nor writes into its file.
	/// </summary>
	public void OnPlayClick() {
		GameManager manager = MonoSingleton<GameManager>.Instance;
		manager.GameInfo.Reset("GameManager");
		manager.GameInfo.SetExpansion(m_Versions);
		foreach (CarcPlayer player in m_Players) {
			manager.GameInfo.AddPlayer(player);
		}
		manager.ResetLocalGameInfo();
		MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame = MonoSingleton<IglooSaveGameManager>.Instance.CreateNewSaveGameName();
		manager.LoadGame();
	}

	public void OnBackClick() {
		ScreenLayouts.BackToMainMenu(this);
	}

	private void ShowPlayers() {
		m_PlayersText.text = string.Join(", ", m_Players.Select(p => p.Name));
	}
}
