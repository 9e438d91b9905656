using System.Collections;
using System.Collections.Generic;
using allalor.screenmanager;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game HUD: one HUDPlayer panel per player, kept on the score system's totals, an end
/// panel for the end of the game, and a button that saves a local game and leaves to the menu.
/// </summary>
public class HUDScreen : BaseScreen {
	public Transform m_PlayersRoot;
	public GameObject m_EndPanel;
	public Button m_QuitBtn;

	private readonly List<HUDPlayer> m_Panels = new List<HUDPlayer>();
	private ScoreSystem m_ScoreSystem;

	public List<HUDPlayer> Panels { get { return m_Panels; } }

	protected override void Awake() {
		base.Awake();
		m_EndPanel.SetActive(false);
		m_QuitBtn.onClick.AddListener(OnQuitClick);
	}

	/// <summary>
	/// Builds a panel per player (one a frame) and shows each player's current total.
	/// </summary>
	public IEnumerator Initialize(List<CarcPlayer> aPlayers) {
		foreach (HUDPlayer old in m_Panels) {
			Destroy(old.gameObject);
		}
		m_Panels.Clear();
		GameInstance game = MonoSingleton<GameManager>.Instance.Game;
		m_ScoreSystem = game != null ? game.ScoreSystem : null;
		if (m_ScoreSystem != null) {
			m_ScoreSystem.OnScoreChanged += OnScoreChanged;
		}
		foreach (CarcPlayer player in aPlayers) {
			HUDPlayer panel = ScreenLayouts.BuildHUDPlayer(m_PlayersRoot, "HUDPlayer_" + player.Name);
			panel.SetPlayer(player);
			if (m_ScoreSystem != null) {
				panel.SetPoints(m_ScoreSystem.GetPlayerTotalScore(player));
			}
			m_Panels.Add(panel);
			yield return null;
		}
	}

	public HUDPlayer GetHUDPlayer(CarcPlayer aPlayer) {
		return m_Panels.Find(p => p.Player == aPlayer);
	}

	/// <summary>
	/// Marks aPlayer's panel as the one whose turn it is (null: nobody's).
	/// </summary>
	public void SetCurrentPlayer(CarcPlayer aPlayer) {
		foreach (HUDPlayer panel in m_Panels) {
			panel.SetCurrentPlayer(panel.Player == aPlayer);
		}
	}

	public void StartEndPanel() {
		m_EndPanel.SetActive(true);
		m_QuitBtn.gameObject.SetActive(false);
	}

	/// <summary>
	/// No turn and no thinking robot any more; the panels already show the final totals.
	/// </summary>
	public void SetupHUDForEndOfGame() {
		foreach (HUDPlayer panel in m_Panels) {
			panel.SetCurrentPlayer(false);
			panel.SetActiveAIThinking(false);
		}
	}

	public void HideAndDeactivateForEndGame() {
		m_EndPanel.SetActive(false);
		m_PlayersRoot.gameObject.SetActive(false);
	}

	public void OnQuitClick() {
		OnSecureClick(() => {
			GameManager manager = MonoSingleton<GameManager>.Instance;
			if (manager.GameInfo != null && !manager.GameInfo.IsOnline) {
				manager.SaveLocalGame();
			} else {
				MonoSingleton<NordadexManager>.Instance.DowManager.QuitLobbyOrGame();
			}
			manager.QuitGame();
		});
	}

	private void OnScoreChanged(CarcPlayer aPlayer, int aTotal) {
		HUDPlayer panel = GetHUDPlayer(aPlayer);
		if (panel != null) {
			panel.SetPoints(aTotal);
		}
	}

	protected override void OnDestroy() {
		if (m_ScoreSystem != null) {
			m_ScoreSystem.OnScoreChanged -= OnScoreChanged;
		}
		base.OnDestroy();
	}
}
