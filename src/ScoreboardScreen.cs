using System.Collections.Generic;
using allalor.screenmanager;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The final scoreboard: a row per player in the order given (highest total first), with name and total. Continue
/// leaves the game for the main menu.
/// </summary>
public class ScoreboardScreen : BaseScreen {
	public Transform m_Rows;
	public Button m_ContinueBtn;

	private readonly List<CarcPlayer> m_Players = new List<CarcPlayer>();

	public List<CarcPlayer> Players { get { return m_Players; } }

	protected override void Awake() {
		base.Awake();
		m_ContinueBtn.onClick.AddListener(OnContinueClick);
	}

	public void Initialize(List<CarcPlayer> aPlayers, ScoreSystem aScoreSystem) {
		foreach (CarcPlayer player in aPlayers) {
			ScreenLayouts.BuildScoreRow(m_Rows, player).text = aScoreSystem.GetPlayerTotalScore(player).ToString();
			m_Players.Add(player);
		}
	}

	public void OnContinueClick() {
		OnSecureClick(() => MonoSingleton<GameManager>.Instance.QuitGame());
	}
}
