/// <summary>
/// Holds the game-list filter settings (player cap, hot-swap, karma, ranked, expansion bit mask);
/// the copy constructor gives the copy its own MaskFlag, so editing one filter's expansions leaves
/// the source unchanged.
/// </summary>
public class GameFilter
{
  public int m_MaxPlayerCount;
  public int m_RobotHotSwap;
  public int m_MinimumKarma;
  public int m_RankedGame;
  public MaskFlag m_GameExpansion;

  public GameFilter()
  {
    this.m_MaxPlayerCount = 1;
    this.m_RobotHotSwap = 0;
    this.m_MinimumKarma = 0;
    this.m_RankedGame = 0;
    this.m_GameExpansion = new MaskFlag();
  }

  public GameFilter(GameFilter aGameFilter)
  {
    this.m_MaxPlayerCount = aGameFilter.m_MaxPlayerCount;
    this.m_RobotHotSwap = aGameFilter.m_RobotHotSwap;
    this.m_MinimumKarma = aGameFilter.m_MinimumKarma;
    this.m_RankedGame = aGameFilter.m_RankedGame;
    this.m_GameExpansion = new MaskFlag();
    this.m_GameExpansion.FlagValue = aGameFilter.m_GameExpansion.FlagValue;
  }
}
