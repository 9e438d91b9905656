using System.Collections.Generic;
using allalor.screenmanager;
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

	public void SetIsChat() {
		IsChat = true;
		ShowMode();
	}

	public void OnBackClick() {
		ScreenLayouts.BackToMainMenu(this);
	}

	private void ShowMode() {
		m_ChatPanel.SetActive(IsChat);
		m_LobbyPanel.SetActive(!IsChat);
	}
}
