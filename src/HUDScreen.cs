using System.Collections;
using System.Collections.Generic;
using System.Linq;
using allalor.screenmanager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game HUD: one HUDPlayer panel per player, kept on the score system's totals, an end
/// panel for the end of the game, and a button that saves a local game and leaves to the menu.
/// On the turn of a human at this device: the drawn tile, a button that turns it, one that steps
/// the feature getting a follower, and a button per cell where the tile fits in that rotation.
/// A switch shows the fields' owners (the region viewer).
/// </summary>
public class HUDScreen : BaseScreen {
	public Transform m_PlayersRoot;
	public GameObject m_EndPanel;
	public Button m_QuitBtn;
	public TextMeshProUGUI m_TileText;
	public Button m_RotateBtn;
	public Button m_FollowerBtn;
	public Transform m_Cells;
	public Button m_RegionViewerBtn;

	private readonly List<HUDPlayer> m_Panels = new List<HUDPlayer>();
	private ScoreSystem m_ScoreSystem;
	private Tile m_Tile;
	private int m_Rotation;
	private int m_Feature;

	protected override void Awake() {
		base.Awake();
		m_EndPanel.SetActive(false);
		m_QuitBtn.onClick.AddListener(OnQuitClick);
		m_RotateBtn.onClick.AddListener(() => { m_Rotation = (m_Rotation + 1) % 4; ShowTurn(); });
		m_FollowerBtn.onClick.AddListener(() => { m_Feature = m_Feature + 1 < m_Tile.Features.Count ? m_Feature + 1 : -1; ShowTurn(); });
		m_RegionViewerBtn.onClick.AddListener(() => {
			GameInstance game = MonoSingleton<GameManager>.Instance.Game;
			game.RegionViewerActive = !game.RegionViewerActive;
			game.RefreshRegionViewer();
		});
		ShowTurn();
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
	/// Marks aPlayer's panel as the one whose turn it is (null: nobody's); a human at this device
	/// gets the turn's buttons for the drawn tile.
	/// </summary>
	public void SetCurrentPlayer(CarcPlayer aPlayer) {
		foreach (HUDPlayer panel in m_Panels) {
			panel.SetCurrentPlayer(panel.Player == aPlayer);
		}
		m_Tile = aPlayer != null && aPlayer.IsMe() ? MonoSingleton<GameManager>.Instance.Game.GameFlow.CurrentTile : null;
		m_Rotation = 0;
		m_Feature = -1;
		ShowTurn();
	}

	/// <summary>
	/// The tile's sides once turned (north, east, south, west), the follower's feature and the cells;
	/// out of a human's turn none of the turn's parts.
	/// </summary>
	private void ShowTurn() {
		foreach (Component part in new Component[] { m_TileText, m_RotateBtn, m_FollowerBtn, m_Cells }) {
			part.gameObject.SetActive(m_Tile != null);
		}
		foreach (Button old in m_Cells.GetComponentsInChildren<Button>(true)) {
			old.gameObject.SetActive(false);
			Destroy(old.gameObject);
		}
		if (m_Tile == null) {
			return;
		}
		string feature = m_Feature < 0 ? "none" : (m_Tile.Features[m_Feature].Type + " " + string.Concat("NESW".Where((letter, side) => Tile.Covers(m_Tile.Features[m_Feature], side, m_Rotation)))).TrimEnd();
		m_TileText.text = "Tile " + m_Tile.m_Id + ": " + string.Concat(Enumerable.Range(0, 4).Select(side => m_Tile.GetEdge(side, m_Rotation))) + (m_Tile.m_Cloister ? " and a cloister" : "") + ", follower: " + feature;
		GameInstance game = MonoSingleton<GameManager>.Instance.Game;
		foreach (GameEvent cell in game.Board.BoardState.GetValidPlacements(m_Tile).FindAll(m => m.Rotation == m_Rotation)) {
			ScreenLayouts.MakeButton(m_Cells, "Cell " + cell.X + "," + cell.Y).onClick.AddListener(() => {
				if (game.GameFlow.PlayHumanMove(cell.X, cell.Y, cell.Rotation, m_Feature)) {
					m_Tile = null;
					ShowTurn();
				}
			});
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
