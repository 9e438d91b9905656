using System.Collections.Generic;
using allalor.screenmanager;
using com.zenmerix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby screen: its player slots, or in chat mode (SetIsChat) the chat panel with the last
/// message popup.
/// </summary>
public class MatchmakingLobbyScreen : BaseScreen {
	public GameObject m_LobbyPanel;
	public GameObject m_ChatPanel;
	public LastChatMessage m_LastChatMessage;
	public List<MatchmakingLobbyPlayer> m_PlayerSlots = new List<MatchmakingLobbyPlayer>();
	public Button m_BackBtn;

	public bool IsChat { get; private set; }

	protected override void Awake() {
		base.Awake();
		m_BackBtn.onClick.AddListener(OnBackClick);
		ShowMode();
	}

	/// <summary>
	/// A lobby shows a slot per seat of the game joined: a private game's seats wait for their
	/// players, a public one's fill as players join. The match the server starts is loaded as a
	/// resume does.
	/// </summary>
	private void Start() {
		if (IsChat) {
			return;
		}
		DOWManager dow = MonoSingleton<NordadexManager>.Instance.DowManager;
		GenericEventManager.Instance.AddListener<Player>(EGlobalEvent.OnPlayerJoinedLobby, OnPlayerJoinedLobby);
		GenericEventManager.Instance.AddListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveUserGameList);
		dow.ServerConnection.LobbyLeftEvent += OnPlayerLeftLobby;
		GameDetails game = dow.Persistence.CurrentGameDetails;
		for (int i = 0; i < m_PlayerSlots.Count; ++i) {
			m_PlayerSlots[i].gameObject.SetActive(i < game.configuration.max_players);
		}
		CarcGameInfo info = GameManager.Instance.GameInfo;
		if (info.IsPrivate) {
			List<CarcPlayer> seats = info.Players;
			for (int i = 0; i < seats.Count; ++i) {
				m_PlayerSlots[i].SetPlayer(seats[i]);
			}
		} else {
			game.players.ForEach(OnPlayerJoinedLobby);
		}
		OnReceiveUserGameList();
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		if (MonoSingleton<GenericEventManager>.IsInstantiated) {
			GenericEventManager.Instance.RemoveListener<Player>(EGlobalEvent.OnPlayerJoinedLobby, OnPlayerJoinedLobby);
			GenericEventManager.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveUserGameList);
		}
		if (MonoSingleton<NordadexManager>.IsInstantiated) {
			NordadexManager.Instance.DowManager.ServerConnection.LobbyLeftEvent -= OnPlayerLeftLobby;
		}
	}

	public void SetIsChat() {
		IsChat = true;
		ShowMode();
	}

	public void OnBackClick() {
		if (!IsChat) {
			MonoSingleton<NordadexManager>.Instance.DowManager.QuitLobbyOrGame();
		}
		ScreenLayouts.BackToMainMenu(this);
	}

	private void ShowMode() {
		m_ChatPanel.SetActive(IsChat);
		m_LobbyPanel.SetActive(!IsChat);
	}

	private MatchmakingLobbyPlayer SlotOf(Player aPlayer) {
		return m_PlayerSlots.Find(s => s.GetPlayer() != null && s.GetPlayer().WWWPlayerID == aPlayer.w_w_w_id);
	}

	/// <summary>
	/// The player's seat, or the first free slot for a newcomer, shows the player in the lobby.
	/// </summary>
	private void OnPlayerJoinedLobby(Player aPlayer) {
		MatchmakingLobbyPlayer slot = SlotOf(aPlayer);
		if (slot == null) {
			slot = m_PlayerSlots.Find(s => s.GetPlayer() == null);
			CarcPlayer player = new CarcPlayer(aPlayer);
			GameManager.Instance.GameInfo.AddPlayer(player, m_PlayerSlots.IndexOf(slot));
			slot.SetPlayer(player);
		}
		slot.GetPlayer().Presence = EPlayerPresence.InGame;
		slot.PlayerJoinedLobby(aPlayer);
	}

	/// <summary>
	/// A private seat waits for its player again; a public one is freed.
	/// </summary>
	private void OnPlayerLeftLobby(long aGameId, Player aPlayer) {
		MatchmakingLobbyPlayer slot = SlotOf(aPlayer);
		if (GameManager.Instance.GameInfo.IsPrivate) {
			slot.GetPlayer().Presence = EPlayerPresence.Present;
			slot.UpdatePresence(aPlayer);
		} else {
			slot.Reset();
		}
	}

	private void OnReceiveUserGameList() {
		DOWManager dow = MonoSingleton<NordadexManager>.Instance.DowManager;
		if (dow.IsGameStarted) {
			GenericEventManager.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveUserGameList);
			GameManager.Instance.ResumeOnlineGame(dow.Persistence.CurrentGameDetails.game_id);
		}
	}
}
