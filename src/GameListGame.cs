/*
 * Draws one row of the game list from a GameDetails record and handles joining that game. The
 * first assignment of GameDetail also spawns a companion stat panel beside the row; the row
 * toggles that panel, hides it along with itself and destroys it in OnDestroy. UpdateVisual caches
 * the join verdict from CanJoin. Update re-checks the connection every frame, and OnTooltipClick
 * explains a refusal. OnJoinClick blocks input, locks the list canvas, subscribes to the global
 * lobby-joined and lobby-denied events and then asks to join; PlayerJoinSuccess moves on to the
 * waiting room, and PlayerJoinFailed undoes the lock.
 */
using System;
using com.zenmerix;
using com.zenmerix.async;
using allalor.screenmanager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameListGame : MonoBehaviour
{
  public Button m_TooltipBtn;
  public Button m_JoinBtn;
  public GameObject m_ExpansionObj;
  public Image m_RobotHotSwapImage;
  public Image m_FriendPresentImage;
  public TextMeshProUGUI m_GameNameText;
  public TextMeshProUGUI m_PlayerCountText;
  public TextMeshProUGUI m_GameClockText;
  public Animator m_ArrowToolTip;
  private GameDetails m_GameDetail;
  private GameListStat m_Stat;
  private BaseScreen m_ParentScreen;
  private ECannotJoinReason m_CannotJoinReason;
  private bool mBlockInputs;

  public GameDetails GameDetail
  {
    get
    {
      return this.m_GameDetail;
    }
    set
    {
      // Only the first assignment creates the stat panel and fills it from that game's
      // configuration; later assignments update the row but leave the panel's details as they
      // were.
      if (this.m_GameDetail == null)
      {
        GameObject statObject = Instantiate(this.m_ExpansionObj);
        // The panel is parented to the row's parent rather than to the row, so it sits beside the
        // row in the list and must be destroyed separately.
        statObject.transform.SetParent(this.transform.parent);
        statObject.transform.localScale = Vector3.one;
        statObject.transform.localPosition = Vector3.zero;
        this.m_Stat = statObject.GetComponent<GameListStat>();
        this.m_Stat.SetGameDetails(value.configuration);
      }
      this.m_GameDetail = value;
      this.UpdateVisual();
    }
  }

  public BaseScreen ParentScreen
  {
    set
    {
      this.m_ParentScreen = value;
    }
  }

  private void OnDestroy()
  {
    this.mBlockInputs = false;
    // Unsubscribes only when the event manager still exists; the new delegate instances match
    // those added in OnJoinClick because delegates to the same method on the same object compare
    // equal.
    if (MonoSingleton<GenericEventManager>.Instance != null)
    {
      MonoSingleton<GenericEventManager>.Instance.RemoveListener<Player>(EGlobalEvent.OnPlayerJoinedLobby, new Action<Player>(this.PlayerJoinSuccess));
      MonoSingleton<GenericEventManager>.Instance.RemoveListener<LobbyJoinDeniedRequest.JoinError>(EGlobalEvent.OnPlayerJoinLobbyDenied, new Action<LobbyJoinDeniedRequest.JoinError>(this.PlayerJoinFailed));
    }
    // Destroyed explicitly because the panel is a sibling of this row, not a child.
    UnityEngine.Object.Destroy(this.m_Stat.gameObject);
  }

  public void UpdateDisplay(bool aShowIt)
  {
    // Hiding also hides the stat panel; showing brings back only the row and leaves the panel
    // hidden.
    if (!aShowIt)
      this.m_Stat.gameObject.SetActive(aShowIt);
    this.gameObject.SetActive(aShowIt);
  }

  private void UpdateVisual()
  {
    this.m_RobotHotSwapImage.color = this.m_GameDetail.configuration.game_mode == GameConfiguration.GameMode.ROBOT_HOTSWAP ? MonoSingleton<GameManager>.Instance.m_RobotSwapActiveColor : MonoSingleton<GameManager>.Instance.m_RobotSwapInactiveColor;
    this.m_FriendPresentImage.color = MonoSingleton<GameManager>.Instance.GameInfo.IsAnyoneFriend(this.m_GameDetail.players) ? MonoSingleton<GameManager>.Instance.m_FriendPresentActiveColor : MonoSingleton<GameManager>.Instance.m_FriendPresentInactiveColor;
    // The localized configuration name is a format string whose argument is the first player's
    // name, so players must hold at least one entry.
    this.m_GameNameText.text = string.Format(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, this.m_GameDetail.configuration.name), this.m_GameDetail.players[0].name);
    // Shows the current player count over the configuration's minimum players; for example, 2
    // players with min_players 4 gives 2/4.
    this.m_PlayerCountText.text = this.m_GameDetail.players.Count.ToString() + "/" + this.m_GameDetail.configuration.min_players.ToString();
    // The configuration timeout is read as seconds.
    this.m_GameClockText.text = TimeSpanUtil.GetTimeText(TimeSpan.FromSeconds((double) this.m_GameDetail.configuration.timeout), EPlayerClockTimeFormat.HighestDivisibleMaxIsDays);
    // The CanJoin result is cached for Update and OnTooltipClick; the tooltip button appears only
    // when joining is refused.
    this.m_CannotJoinReason = MonoSingleton<NordadexManager>.Instance.DowManager.CanJoin(this.m_GameDetail);
    this.m_JoinBtn.interactable = this.m_CannotJoinReason == ECannotJoinReason.None;
    this.m_TooltipBtn.gameObject.SetActive(!this.m_JoinBtn.interactable);
  }

  private void LockGameListScreenCanvas(bool aLock)
  {
    GameListScreen screen = MonoSingleton<ScreenManager>.Instance.GetScreen(EScreen.GameListScreen) as GameListScreen;
    // Nothing to lock when the list screen is not found.
    if (screen == null)
      return;
    screen.LockMasterCanvas(aLock);
  }

  public void OnJoinClick()
  {
    // Ignores repeat clicks until PlayerJoinFailed clears the flag.
    if (this.mBlockInputs)
      return;
    this.LockGameListScreenCanvas(true);
    this.mBlockInputs = true;
    // The listeners are added before JoinLobby is called, so a reply cannot arrive unheard.
    MonoSingleton<GenericEventManager>.Instance.AddListener<Player>(EGlobalEvent.OnPlayerJoinedLobby, new Action<Player>(this.PlayerJoinSuccess));
    MonoSingleton<GenericEventManager>.Instance.AddListener<LobbyJoinDeniedRequest.JoinError>(EGlobalEvent.OnPlayerJoinLobbyDenied, new Action<LobbyJoinDeniedRequest.JoinError>(this.PlayerJoinFailed));
    // The game's expansions and options are copied into GameInfo before the join request is sent.
    CarcGameConfigurationData configurationData = MonoSingleton<GameManager>.Instance.GameInfo.ExtractGameData(this.m_GameDetail.configuration);
    MonoSingleton<GameManager>.Instance.GameInfo.SetExpansion(configurationData.GameVersions);
    MonoSingleton<GameManager>.Instance.GameInfo.SetOption(configurationData.GameOptions);
    MonoSingleton<NordadexManager>.Instance.DowManager.JoinLobby(this.m_GameDetail.game_id);
  }

  public void Update()
  {
    // Runs every frame: Join is enabled only while connected and authenticated, and only when
    // CanJoin allowed it in UpdateVisual.
    if (!MonoSingleton<ConnectionManager>.Instance.Connected || MonoSingleton<NordadexManager>.Instance.DowManager.ServerConnection.ConnectionState != NordadexDigital.PlayReal.Plugin.Network.ConnectionState.Authenticated)
      this.m_JoinBtn.interactable = false;
    else
      this.m_JoinBtn.interactable = this.m_CannotJoinReason == ECannotJoinReason.None;
  }

  public void OnShowStatClick()
  {
    // Toggles the panel and mirrors its new state on the arrow animator's IsOpen flag.
    this.m_Stat.gameObject.SetActive(!this.m_Stat.isActiveAndEnabled);
    this.m_ArrowToolTip.SetBool("IsOpen", this.m_Stat.gameObject.activeSelf);
  }

  public void OnTooltipClick()
  {
    // Only refused joins have a tooltip.
    if (this.m_CannotJoinReason == ECannotJoinReason.None)
      return;
    TooltipScreen screen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.TooltipScreen, EScreen.Unknown, null, true) as TooltipScreen;
    string content = string.Empty;
    switch (this.m_CannotJoinReason)
    {
      case ECannotJoinReason.NotEnoughGamePlayed:
        content = LocalizationUtil.LocalizeString(ELocalizationSection.Error_msg, "CARC_ERROR_SERVERBROWSER_NO20");
        // The games needed for a ranked game go into the localized text as its format argument.
        content = string.Format(content, DOWManager.GAMES_PLAYED_FOR_RANKED);
        break;
      case ECannotJoinReason.NotEnoughKarma:
      // Karma and rank refusals share one message.
      case ECannotJoinReason.NotEnoughRank:
        content = LocalizationUtil.LocalizeString(ELocalizationSection.Error_msg, "CARC_ERROR_SERVERBROWSER_POPUP_CANNOT_JOIN_MIN_KARMA_RANKING");
        break;
    }
    screen.SetInfo(this.m_ParentScreen, this.m_JoinBtn.transform, new Vector3(-3f, 0.0f, 0.0f), LocalizationUtil.LocalizeString(ELocalizationSection.Error_msg, "CARC_ERROR_GENERIC_ERROR_TITLE"), content);
  }

  private void PlayerJoinSuccess(Player aPlayer)
  {
    // The joined-lobby event is global, so joins by other players are ignored.
    if (!MonoSingleton<GameManager>.Instance.GameInfo.IsMyPlayer(aPlayer))
      return;
    // When this player joins, the waiting room replaces the game list screen; here the listeners
    // stay registered until OnDestroy.
    MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.WaitingRoomScreen, EScreen.GameListScreen, null, true);
    MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.GameListScreen);
  }

  private void PlayerJoinFailed(LobbyJoinDeniedRequest.JoinError aCause)
  {
    // Undoes everything OnJoinClick set up (the listeners, the canvas lock and the input block) so
    // the player can try another game, then reports the refusal in a popup.
    MonoSingleton<GenericEventManager>.Instance.RemoveListener<Player>(EGlobalEvent.OnPlayerJoinedLobby, new Action<Player>(this.PlayerJoinSuccess));
    MonoSingleton<GenericEventManager>.Instance.RemoveListener<LobbyJoinDeniedRequest.JoinError>(EGlobalEvent.OnPlayerJoinLobbyDenied, new Action<LobbyJoinDeniedRequest.JoinError>(this.PlayerJoinFailed));
    this.LockGameListScreenCanvas(false);
    this.mBlockInputs = false;
    if (ApplicationManager.useDebugLog)
      Debug.LogWarning("GameListGame :: PlayerJoinFailed : Cannot join the lobby. Maybe it is full? - cause = " + aCause.ToString());
    GenericPopup.Show("CARC_ERROR_POPUP_CANNOT_JOIN_LOBBY", ELocalizationSection.Error_msg, GenericPopup.EPopupButtons.Ok, null);
  }
}
