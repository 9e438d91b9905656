using System.Collections.Generic;
using allalor.screenmanager;
using com.zenmerix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The server's open games, one GameListGame entry each, shown or hidden by the current filter.
/// The list follows every new open-game list from the server; the filter screen edits the filter.
/// </summary>
public class GameListScreen : BaseScreen {
	public Transform m_Content;
	public GameObject m_InputBlocker;
	public Button m_FilterBtn;
	public Button m_RefreshBtn;
	public Button m_BackBtn;

	private GameFilter m_Filter = new GameFilter();
	private readonly Dictionary<long, GameListGame> m_Entries = new Dictionary<long, GameListGame>();
	private DOWManager m_DowManager;
	private bool m_Locked;

	public List<GameListGame> Entries { get { return new List<GameListGame>(m_Entries.Values); } }

	protected override void Awake() {
		base.Awake();
		m_FilterBtn.onClick.AddListener(OnFilterClick);
		m_RefreshBtn.onClick.AddListener(OnRefreshClick);
		m_BackBtn.onClick.AddListener(OnBackClick);
		m_InputBlocker.SetActive(false);
	}

	void Start() {
		m_DowManager = MonoSingleton<NordadexManager>.Instance.DowManager;
		m_DowManager.OnReceiveLobbyGameList += Refresh;
		Refresh();
		m_DowManager.RequestLobbyGameList();
	}

	protected override void OnDestroy() {
		if (m_DowManager != null) {
			m_DowManager.OnReceiveLobbyGameList -= Refresh;
		}
		base.OnDestroy();
	}

	public void Show(GameFilter aFilter) {
		m_Filter = aFilter ?? new GameFilter();
		Refresh();
	}

	/// <summary>
	/// Blocks the list's inputs while a join is pending.
	/// </summary>
	public void LockMasterCanvas(bool aLock) {
		m_Locked = aLock;
		m_InputBlocker.SetActive(aLock);
		m_FilterBtn.interactable = !aLock;
		m_RefreshBtn.interactable = !aLock;
		m_BackBtn.interactable = !aLock;
	}

	public void OnFilterClick() {
		if (m_Locked) {
			return;
		}
		MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.GameFilterScreen, EScreen.GameListScreen, new object[] { this, m_Filter });
	}

	public void OnRefreshClick() {
		if (!m_Locked) {
			MonoSingleton<NordadexManager>.Instance.DowManager.RequestLobbyGameList();
		}
	}

	public void OnBackClick() {
		if (!m_Locked) {
			ScreenLayouts.BackToMainMenu(this);
		}
	}

	/// <summary>
	/// One entry per open game with players (its name shows the first player's), entries of games
	/// gone from the list removed, each shown when it matches the filter.
	/// </summary>
	private void Refresh() {
		if (this == null) {
			return;
		}
		List<GameDetails> games = MonoSingleton<NordadexManager>.Instance.DowManager.LobbyGameList ?? new List<GameDetails>();
		HashSet<long> ids = new HashSet<long>();
		foreach (GameDetails game in games) {
			if (game.configuration != null && game.players != null && game.players.Count > 0) {
				ids.Add(game.game_id);
			}
		}
		foreach (long id in new List<long>(m_Entries.Keys)) {
			if (!ids.Contains(id)) {
				if (m_Entries[id] != null) {
					Destroy(m_Entries[id].gameObject);
				}
				m_Entries.Remove(id);
			}
		}
		foreach (GameDetails game in games) {
			if (!ids.Contains(game.game_id)) {
				continue;
			}
			GameListGame entry;
			if (!m_Entries.TryGetValue(game.game_id, out entry)) {
				entry = ScreenLayouts.BuildGameListGame(m_Content, game.game_id);
				entry.ParentScreen = this;
				m_Entries[game.game_id] = entry;
			}
			entry.GameDetail = game;
			entry.UpdateDisplay(Matches(m_Filter, game.configuration));
		}
	}

	/// <summary>
	/// A value of 1 for the player count and 0 for the yes/no choices mean any; the minimum karma
	/// is a karma level index (GameManager.m_KarmaLevel) and the game must ask at least that
	/// level; the game must hold every version set in the filter.
	/// </summary>
	public static bool Matches(GameFilter aFilter, GameConfiguration aConfiguration) {
		if (aFilter.m_MaxPlayerCount > 1 && aConfiguration.max_players != aFilter.m_MaxPlayerCount) {
			return false;
		}
		if (aFilter.m_RobotHotSwap != 0 && (aConfiguration.game_mode == GameConfiguration.GameMode.ROBOT_HOTSWAP) != (aFilter.m_RobotHotSwap == 1)) {
			return false;
		}
		if (aFilter.m_RankedGame != 0 && aConfiguration.ranked != (aFilter.m_RankedGame == 1)) {
			return false;
		}
		List<int> levels = MonoSingleton<GameManager>.Instance.m_KarmaLevel;
		if (levels != null && levels.Count > 0 && aConfiguration.min_karma < levels[Mathf.Clamp(aFilter.m_MinimumKarma, 0, levels.Count - 1)]) {
			return false;
		}
		int versions = aFilter.m_GameExpansion.FlagValue;
		return (aConfiguration.expansions & versions) == versions;
	}
}
