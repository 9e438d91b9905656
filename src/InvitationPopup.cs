using allalor.screenmanager;
using com.zenmerix;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// An invitation to a private game: who invites, the game and its details. Accept joins it,
/// Decline tells the server; both close the popup.
/// </summary>
public class InvitationPopup : BaseScreen {
	public TextMeshProUGUI m_InvitedByText;
	public TextMeshProUGUI m_GameNameText;
	public TextMeshProUGUI m_PlayerCountText;
	public GameListStat m_Stat;
	public Button m_AcceptBtn;
	public Button m_DeclineBtn;

	public long GameId { get; private set; }

	protected override void Awake() {
		base.Awake();
		m_AcceptBtn.onClick.AddListener(OnAcceptClick);
		m_DeclineBtn.onClick.AddListener(OnDeclineClick);
	}

	/// <summary>However the popup goes, a later invitation to its game shows again.</summary>
	protected override void OnDestroy() {
		base.OnDestroy();
		if (MonoSingleton<NordadexManager>.IsInstantiated) {
			MonoSingleton<NordadexManager>.Instance.DowManager.RemoveInviteGameFromListDisplayedPopup(GameId);
		}
	}

	public void SetGameDetails(GameConfiguration aConfiguration, string aInvitedBy, long aGameId, int aPlayerCount) {
		GameId = aGameId;
		m_InvitedByText.text = aInvitedBy;
		m_GameNameText.text = string.Format(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, aConfiguration.name ?? string.Empty), aInvitedBy);
		m_PlayerCountText.text = aPlayerCount + "/" + aConfiguration.max_players;
		m_Stat.SetGameDetails(aConfiguration);
	}

	public void OnAcceptClick() {
		MonoSingleton<GameManager>.Instance.AccepteInvitePrivateGame(GameId);
		Close();
	}

	public void OnDeclineClick() {
		MonoSingleton<NordadexManager>.Instance.DowManager.DeclineGameInvite(GameId);
		Close();
	}
}
