/*
 * Lets the player edit a copy of the game-list filter and hands the result back to the game list
 * screen. SetInfo, reached through SetInfos, must run first. It trims the karma levels to those
 * the player has reached, stores the list screen and makes two copies of the incoming filter: one
 * kept for Back and one edited by the click handlers. Each click handler logs a navigation event,
 * changes the current filter and calls UpdateFilterVisual to redraw the texts, the karma level and
 * the expansion toggles. Done returns the edited copy and Back the untouched one, and both then
 * remove this screen.
 */
using System.Collections.Generic;
using com.zenmerix;
using allalor.screenmanager;
using TMPro;

public class GameFilterScreen : CreateGameScreen2
{
  public TextMeshProUGUI m_MaxPlayerCountText;
  public TextMeshProUGUI m_RobotHotSwapText;
  public TextMeshProUGUI m_RankedGameText;
  public ELocalizationSection m_LocSection;
  public string m_AnyKey;
  public string m_YesKey;
  public string m_NoKey;
  private GameListScreen m_GameListScreen;
  private GameFilter m_InitialGameFilter;
  private GameFilter m_CurrentGameFilter;

  /// <summary>
  /// aInfos must be an object[] holding the GameListScreen at index 0 and the GameFilter at index
  /// 1; null skips SetInfo but still reaches the base call.
  /// </summary>
  public override void SetInfos(object aInfos)
  {
    if (aInfos != null)
    {
      object[] infos = (object[]) aInfos;
      this.SetInfo((GameListScreen) infos[0], (GameFilter) infos[1]);
    }
    base.SetInfos(aInfos);
  }

  public void OnMaxPlayerClick()
  {
    MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.GameFilterScreen, AmplitudeNavAction.filter_max_player, AmplitudeOtherAction.not_applicable);
    // Cycles 1 through 5: the modulo turns 5+1 into 0, which is bumped to 1, giving 1,2,3,4,5,1; a
    // value of 1 is shown as the any text.
    this.m_CurrentGameFilter.m_MaxPlayerCount = (this.m_CurrentGameFilter.m_MaxPlayerCount + 1) % 6;
    if (this.m_CurrentGameFilter.m_MaxPlayerCount == 0)
      this.m_CurrentGameFilter.m_MaxPlayerCount = 1;
    this.UpdateFilterVisual();
  }

  public void OnBotHotSwapClick()
  {
    MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.GameFilterScreen, AmplitudeNavAction.filter_hotbot_swap, AmplitudeOtherAction.not_applicable);
    // Cycles 0,1,2, which SetTextValue shows as any, yes and no.
    this.m_CurrentGameFilter.m_RobotHotSwap = (this.m_CurrentGameFilter.m_RobotHotSwap + 1) % 3;
    this.UpdateFilterVisual();
  }

  public void OnMinimumKarmaClick()
  {
    MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.GameFilterScreen, AmplitudeNavAction.filter_minimum_karma, AmplitudeOtherAction.not_applicable);
    // Stores the inherited current karma level, which UpdateFilterVisual later passes back to
    // SetKarmaLevel.
    this.m_CurrentGameFilter.m_MinimumKarma = this.m_CurrentKarmaLevel;
    this.UpdateFilterVisual();
  }

  public void OnRankedGameClick()
  {
    MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.GameFilterScreen, AmplitudeNavAction.filter_ranked_game, AmplitudeOtherAction.not_applicable);
    // Same three-state cycle as the hot-swap setting.
    this.m_CurrentGameFilter.m_RankedGame = (this.m_CurrentGameFilter.m_RankedGame + 1) % 3;
    this.UpdateFilterVisual();
  }

  public void OnBackClick()
  {
    MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.GameFilterScreen, EScreen.GameListScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
    // Returns the filter as it was when the screen opened, discarding all edits.
    this.m_GameListScreen.Show(this.m_InitialGameFilter);
    MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
  }

  public void OnDoneClick()
  {
    MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.GameFilterScreen, EScreen.GameListScreen, AmplitudeNavAction.done, AmplitudeOtherAction.not_applicable);
    this.m_GameListScreen.Show(this.m_CurrentGameFilter);
    MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
  }

  public void OnResetAllFilterClick()
  {
    MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.GameFilterScreen, AmplitudeNavAction.filter_default, AmplitudeOtherAction.not_applicable);
    // Resets to defaults: player cap 1 (any), hot-swap, ranked and karma 0, and no expansion bits;
    // the initial copy used by Back is untouched.
    this.m_CurrentGameFilter = new GameFilter();
    this.UpdateFilterVisual();
  }

  public void OnBuyOverrideClick()
  {
    // Opens the store for the selected expansion and passes along an array shaped like the one
    // SetInfos expects, holding the list screen and the current filter.
    this.OnSecureClick(() => this.ShowScreenAndCloseCurrent(EScreen.StoreProductScreen, true, new object[]
    {
      this.m_ExpansionSelected,
      new object[]
      {
        this.m_GameListScreen,
        this.m_CurrentGameFilter
      }
    }, true));
  }

  public void SetInfo(GameListScreen aGameListScreen, GameFilter aGameFilter)
  {
    Player myPlayer = MonoSingleton<NordadexManager>.Instance.DowManager.GetMyPlayer();
    // Copies the karma level table so the trimming below leaves GameManager's list intact. It then
    // walks down from the highest entry, dropping levels above the player's karma. Example: with
    // levels 0,100,500 and karma 250, 500 is removed and index 1 is selected; if no level is
    // reached, the list ends empty and SetKarmaLevel is not called here.
    this.m_KarmaLevel = new List<int>(MonoSingleton<GameManager>.Instance.m_KarmaLevel);
    for (int index = this.m_KarmaLevel.Count - 1; index >= 0; --index)
    {
      if (myPlayer.karma >= this.m_KarmaLevel[index])
      {
        this.SetKarmaLevel(index);
        break;
      }
      this.m_KarmaLevel.RemoveAt(index);
    }
    this.m_GameListScreen = aGameListScreen;
    // Two separate copies: Back restores the first, the handlers edit the second, and the caller's
    // filter is never modified.
    this.m_InitialGameFilter = new GameFilter(aGameFilter);
    this.m_CurrentGameFilter = new GameFilter(aGameFilter);
    this.UpdateFilterVisual();
  }

  public override void OnSelectExpansion(EGameVersion aExpansion, bool aSelected)
  {
    // Ignores toggle events that arrive before SetInfo has created the filter.
    if (this.m_CurrentGameFilter == null)
      return;
    // The expansion enum value is used directly as the bit to set or clear in the mask.
    int bitsToAdd = (int) aExpansion;
    if (aSelected)
      this.m_CurrentGameFilter.m_GameExpansion.AddFlag(bitsToAdd);
    else
      this.m_CurrentGameFilter.m_GameExpansion.RemoveFlag(bitsToAdd);
    base.OnSelectExpansion(aExpansion, aSelected);
  }

  private void UpdateFilterVisual()
  {
    this.m_MaxPlayerCountText.text = this.m_CurrentGameFilter.m_MaxPlayerCount == 1 ? LocalizationUtil.LocalizeString(this.m_LocSection, this.m_AnyKey) : this.m_CurrentGameFilter.m_MaxPlayerCount.ToString();
    // m_MinimumKarma is used as an index into the karma levels.
    this.SetKarmaLevel(this.m_CurrentGameFilter.m_MinimumKarma);
    this.SetTextValue(this.m_CurrentGameFilter.m_RobotHotSwap, this.m_RobotHotSwapText);
    this.SetTextValue(this.m_CurrentGameFilter.m_RankedGame, this.m_RankedGameText);
    // Syncs each expansion toggle with the mask: a set bit marks the toggle selected, and
    // otherwise its status is reset.
    for (int index = 0; index < this.m_ExpansionScript.Count; ++index)
    {
      if (!this.m_CurrentGameFilter.m_GameExpansion.HasFlag((int) this.m_ExpansionScript[index].Expansion))
        this.m_ExpansionScript[index].ResetStatus();
      else
        this.m_ExpansionScript[index].SetSelectClick(true);
    }
  }

  private void SetTextValue(int aValue, TextMeshProUGUI aText)
  {
    string key = string.Empty;
    // 0, 1 and 2 map to the any, yes and no keys, matching the three-state cycles above.
    switch (aValue)
    {
      case 0:
        key = this.m_AnyKey;
        break;
      case 1:
        key = this.m_YesKey;
        break;
      case 2:
        key = this.m_NoKey;
        break;
    }
    aText.text = LocalizationUtil.LocalizeString(this.m_LocSection, key);
  }
}
