/*
 * Runs one match from loading to teardown as a MonoBehaviour. Start registers the instance with
 * GameManager and launches InitializeGame, which attaches the loading screen, builds GameFlow,
 * ScoreSystem and the two AI board copies, loads tile sets and the board, attaches the HUD and
 * shows the first tile; that tile's callback starts the game state. Update then ticks GameFlow
 * while m_GameStarted is set. For online games it also refreshes the player clock, or asks
 * GameManager to handle a match error after a long disconnection or a missed turn reported by
 * OnReceiveGameList. Closed regions are queued with AddRegionToAnimClose and played one at a time
 * by StartAnimPointsCloseRegion through ShowMeepleNScoreFX. The end sequence chains result,
 * victory or tie, achievement and scoreboard screens through completion callbacks, and QuitGame
 * and OnDestroy tear the state down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using allalor.screenmanager;
using com.zenmerix.async;
using UnityEngine;
using Frima.Igloo.Sound;

/// <summary>
/// RefreshRegionViewer and the animation methods below reach the current game through GameManager's
/// Game property rather than through this, so they act on whichever object that property holds.
/// </summary>
public class GameInstance : MonoBehaviour
{
    /// <summary>
    /// Created in Start with one null entry per possible player (GameManager.MAX_PLAYERS); the same
    /// holds for the flag and single region viewer arrays below.
    /// </summary>
    public MaterialPropertyBlock[] m_MeepleMaterialPropertyBlocks;
    public MaterialPropertyBlock[] m_FlagMaterialPropertyBlocks;
    public MaterialPropertyBlock[] m_RegionViewerSingleMaterialPropertyBlocks;
    public Dictionary<string, MaterialPropertyBlock> m_RegionViewerMultiMaterialPropertyBlocks = new Dictionary<string, MaterialPropertyBlock>();
    public Board Board;
    public ScoreSystem ScoreSystem;
    /// <summary>
    /// Created in CreateAllBaseComponents and set to null by QuitGame; Update calls it every frame
    /// while m_GameStarted is true, which is why QuitGame clears that flag as well.
    /// </summary>
    public GameFlow GameFlow;

    /// <summary>
    /// True from the end of InitializeGame until QuitGame or the online disconnection timeout in
    /// Update clears it.
    /// </summary>
    public bool GameStarted
    {
        get { return m_GameStarted; }
    }

    protected CarcGameInfo GameInfo;
    [HideInInspector]
    public HUDScreen HUD;

    private bool m_GameStarted;
    private bool m_EndGameSequenceStarted;
    /// <summary>
    /// Empty Board component on its own "BoardCopyAI" GameObject, handed to Board.CreateSoftCopy by
    /// GetBoardCopy and cleaned in OnDestroy; m_BoardGraphCopy plays the same part for
    /// GetBoardGraphCopy.
    /// </summary>
    protected Board m_BoardCopy;
    protected Board m_BoardGraphCopy;
    private LoadingScreen m_LoadingScreen;
    private ResultScreen m_ResultScreen;
    public ScoreboardScreen m_ScoreboardScreen;
    public NodeEditorFramework.AICanvas AICanvas;

    /// <summary>
    /// Read by RefreshRegionViewer and forced back to false by InitializeGame, so each match starts
    /// with the viewer off.
    /// </summary>
    public bool RegionViewerActive { get; set; }

    public AudioController AmbientSoundControllerPrefab;
    public bool m_IsLastPlayedFXHidden;
    public int m_NbRegionClose_Temps;

    /// <summary>
    /// Queue of meeple and region pairs filled by AddRegionToAnimClose and played in insertion
    /// order by StartAnimPointsCloseRegion; the same region may appear several times, once per
    /// meeple.
    /// </summary>
    public List<Tuple<MeepleData, Region>> m_RegionToClose = new List<Tuple<MeepleData, Region>>();

	private const float UPDATE_PLAYER_TIME = 5f; // In seconds
	/// <summary>
	/// Counts down by frame time while an online game is connected; when it drops below zero Update
	/// refreshes the player clock and resets it to UPDATE_PLAYER_TIME.
	/// </summary>
	private float m_DelayUpdatePlayerClock;

    private const float WAIT_IN_ONLINE_GAME_BROKEN = 65f; // In seconds. 65 seconds avoid to pass the server clock
    /// <summary>
    /// Counts down only while an online game has lost its connection; reaching zero requests a
    /// reload and restores the full wait.
    /// </summary>
    private float m_DelayOnlineGameBrokenBackToMenu = WAIT_IN_ONLINE_GAME_BROKEN;
    /// <summary>
    /// Set by the disconnection timeout or by OnReceiveGameList and consumed at the start of the
    /// next Update, so ProcessErrorDuringMatch runs once per request.
    /// </summary>
    bool m_NeedToReloadGame = false;


    public bool IsMainThread = true;

    /// <summary>
    /// Start reports a screen change with a different pair of screens for online and local games,
    /// then prepares this instance and launches loading.
    /// </summary>
    private void Start()
    {
        // AMPLITUDE
        if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game,
                AmplitudeScreen.InGame,
                AmplitudeScreen.not_applicable, AmplitudeNavAction.not_applicable, AmplitudeOtherAction.not_applicable);
        }
        else
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game,
                AmplitudeScreen.LoadingLocalGame,
                AmplitudeScreen.InGame,
                AmplitudeNavAction.not_applicable, AmplitudeOtherAction.not_applicable);
        }

        // GameInfo must be cached before StartCoroutine: the coroutine's first step runs at once
        // and, when a loading screen already exists, reaches CreateAllBaseComponents without
        // yielding, and that method reads GameInfo.
        GameInfo = MonoSingleton<GameManager>.Instance.GameInfo;

        // One slot per player.
        m_MeepleMaterialPropertyBlocks = new MaterialPropertyBlock[GameManager.MAX_PLAYERS];
        m_FlagMaterialPropertyBlocks = new MaterialPropertyBlock[GameManager.MAX_PLAYERS];
        m_RegionViewerSingleMaterialPropertyBlocks = new MaterialPropertyBlock[GameManager.MAX_PLAYERS];

        // Registered before loading begins so code reached during initialization can already find
        // this instance through GameManager.
        MonoSingleton<GameManager>.Instance.SetGameInstance(this);

        StartCoroutine(InitializeGame());

        if (MonoSingleton<InputManager>.Instance != null)
        {
            MonoSingleton<InputManager>.Instance.UnblockMultitouch();
        }
        // Removed again in OnDestroy; OnReceiveGameList ignores events until the game has started.
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveGameList);
    }

    //Once every camera has rendered, the color values of a region can be updated if RegionViewerActive is true
    public void RefreshRegionViewer(bool aForceRefresh = false)
    {
        if (!MonoSingleton<GameManager>.Instance.Game.IsMainThread && !aForceRefresh)//Only MainGame can display Region Viewer, AI and Tutorial Games cannot
            return;

        List<Region> rootRegions = MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetAllRootRegions();
        int nbRoots = rootRegions.Count;
        for (int i = 0; i < nbRoots; ++i)
        {
            Region region = rootRegions[i];
            if (!(region is FieldRegion))
                continue;

            // When the viewer is on, each field root region is first switched off and then on
            // again, so its colors are rebuilt from the current board; when off, only the single
            // switch-off call runs. Regions that are not FieldRegion are skipped, and
            // aForceRefresh also bypasses the main-game check above.
            if (RegionViewerActive)
                region.ActivateRegionViewer(false, aForceRefresh);
            region.ActivateRegionViewer(RegionViewerActive, aForceRefresh);
        }
    }

    /// <summary>
    /// Every member and singleton is checked before use, so teardown still completes when
    /// initialization stopped early or a manager is absent.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (ScoreSystem != null)
            ScoreSystem.Dispose();
        
        if (m_RegionToClose != null)
            m_RegionToClose.Clear();

        m_ScoreboardScreen = null;
        m_ResultScreen = null;
        m_LoadingScreen = null;

        if (m_BoardCopy != null)
            m_BoardCopy.Clean();

        if (m_BoardGraphCopy != null)
            m_BoardGraphCopy.Clean();

        //tutorial debugger
        if (MonoSingleton<DebugRegionManager>.Instance != null)
        {
            MonoSingleton<DebugRegionManager>.Instance.Reset();
        }

        if (MonoSingleton<TileManager>.IsInstantiated)
        {
            MonoSingleton<TileManager>.Instance.ResetTileManager();
        }

        if (MonoSingleton<InputManager>.Instance != null)
        {
            MonoSingleton<InputManager>.Instance.BlockMultitouch();
        }
        if (MonoSingleton<GenericEventManager>.Instance != null)
            MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveGameList);

        // Clears the FastPoolUtil pools and resets IntGuid; both are static and live outside this
        // instance.
        FastPoolUtil.ClearAllPool();
        IntGuid.Reset();
    }

    /// <summary>
    /// Steps run in a fixed order across several frames: loading screen, base components, tile and
    /// board loading, HUD, audio and analytics, then the first tile and removal of the loading
    /// screen.
    /// </summary>
    public IEnumerator InitializeGame()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInstance::InitializeGame");
        // An existing loading screen is reused; only a newly attached one is given a frame to
        // render before the heavy work begins.
        m_LoadingScreen = MonoSingleton<ScreenManager>.Instance.GetScreen(EScreen.LoadingScreen) as LoadingScreen;
        if (m_LoadingScreen == null)
        {
            m_LoadingScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.LoadingScreen) as LoadingScreen;
            yield return null;
        }

        // Must precede loading: it fills GameInfo's game state, which supplies GameVersions, and
        // builds ScoreSystem, which the end-of-game screens read.
        CreateAllBaseComponents();
        yield return LoadGameComponentsCoroutine();

        //hud screen
        HUD = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.HUDScreen) as HUDScreen;
        // Players are passed in the value order of PlayersBySlotIndex; the collection and the
        // extra frame that follows come after the HUD has finished initializing.
        yield return HUD.Initialize(GameInfo.PlayersBySlotIndex.Values.Cast<CarcPlayer>().ToList());
        // force memory collection end of game init
        GC.Collect();
        yield return null;

        if (MonoSingleton<SoundManager>.IsInstantiated)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.GameBegins);
        }

        if (MonoSingleton<SoundManager>.IsInstantiated)
        {
            MonoSingleton<SoundManager>.Instance.PlayInGameMusic();
        }

        Instantiate(AmbientSoundControllerPrefab, transform);

        MonoSingleton<AmplitudeManager>.Instance.MatchStart();
        MonoSingleton<AmplitudeManager>.Instance.UpdateTimeSessionGamePlay(true);

        yield return null;

        //destroy scoreboard from a previous game
        if (MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.ScoreboardScreen))
        {
            MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.ScoreboardScreen);
        }

        // The clock is reset and m_GameStarted flips only here, so Update begins ticking GameFlow
        // after the board and HUD are ready.
        m_DelayUpdatePlayerClock = UPDATE_PLAYER_TIME;
        m_GameStarted = true;

        RegionViewerActive = false;//unactivate RegionViewer at the start of a game
        // The game state starts only in OnFirstTileShowed; the loading screen below is removed one
        // frame after the request, without waiting for that callback.
        this.Board.ShowFirstTile(OnFirstTileShowed);
        yield return null;

		// unload loading screen
		MonoSingleton<ScreenManager>.Instance.RemoveScreen(m_LoadingScreen);
    }

    /// <summary>
    /// StartGame runs before OnGameStarted is dispatched, so listeners already see a started game
    /// state.
    /// </summary>
    private void OnFirstTileShowed()
    {
        MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.StartGame();
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnGameStarted);
    }

    /// <summary>
    /// Teardown order: stop tweens, clean the board, reset managers, remove screens, end GameFlow,
    /// clear m_GameStarted, then hand aRestartGame to UnloadAllInGameBundles, its only use.
    /// </summary>
    public IEnumerator QuitGame(bool aRestartGame = false)
    {
        MonoSingleton<AmplitudeManager>.Instance.UpdateTimeSessionGamePlay(false);

        // Cancelling all tweens first stops pending callbacks, such as the meeple return in
        // ShowMeepleNScoreFX, from touching a board that is being cleaned.
        LeanTween.cancelAll();

        if (Board != null)
        {
            Board.Clean();
        }
        else if (ApplicationManager.useDebugLog)
        {
            Debug.LogError("GameInstance::QuitGame Board == null");
        }

        UnloadAllManagers();

        MonoSingleton<ScreenManager>.Instance.RemoveScreen(HUD);

        if (m_ResultScreen)
        {
            MonoSingleton<ScreenManager>.Instance.RemoveScreen(m_ResultScreen);
            m_ResultScreen = null;
        }

        if (m_ScoreboardScreen)
        {
            MonoSingleton<ScreenManager>.Instance.RemoveScreen(m_ScoreboardScreen);
            m_ScoreboardScreen = null;
        }

        if (GameFlow != null)
        {
            GameFlow.OnQuitGame();
            GameFlow = null;
        }
        else if (ApplicationManager.useDebugLog)
        {
            Debug.LogError("GameInstance::QuitGame GameFlow == null");
        }

        // Without this, the next Update would call GameFlow.Update on the null reference left
        // above.
        m_GameStarted = false;

        yield return UnloadAllInGameBundles(aRestartGame);

        yield return null;
    }

    protected void OnApplicationQuit()
    {
        MonoSingleton<AmplitudeManager>.Instance.UpdateTimeSessionGamePlay(false);
    }

    /// <summary>
    /// m_ResultScreen is assigned in EndOfGameSequence and cleared only by QuitGame and OnDestroy,
    /// so this stays true after the result screen has been removed by enum.
    /// </summary>
    public bool IsResultScreenShown()
    {
        return m_ResultScreen != null;
    }

    public bool EndGameSequenceStarted
    {
        get { return m_EndGameSequenceStarted; }
    }

    /// <summary>
    /// The flag is never cleared in this class, so the sequence starts at most once per instance,
    /// however often this is called.
    /// </summary>
    public void StartEndOfGameSequence()
    {
        if (m_EndGameSequenceStarted)
            return;
        m_EndGameSequenceStarted = true;

        StartCoroutine(EndOfGameSequence());
    }

    /// <summary>
    /// The end turn button is removed and camera input disabled first, so the player cannot act
    /// while the end panels play.
    /// </summary>
    IEnumerator EndOfGameSequence()
    {
        MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.EndTurnButton);
        MonoSingleton<GameManager>.Instance.CamTarget.DisableUserInput();

        // End panel & someother common work
        HUD.StartEndPanel();
        HUD.SetupHUDForEndOfGame();

        //delete saveatto if it's a backup to quit or when victory
        if (!MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
        {
            string currentSaveGame = MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame;
            if (!string.IsNullOrEmpty(currentSaveGame))
            {
                MonoSingleton<IglooSaveGameManager>.Instance.DeleteSaveGame(currentSaveGame);
                MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame = null;
            }
        }

        // Waiting until all animations are done
        yield return new WaitForSeconds(3.5f);

        // Hide hud remains
        HUD.HideAndDeactivateForEndGame();

        //Show result screen
        m_ResultScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.ResultScreen) as ResultScreen;
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game,
            AmplitudeScreen.InGame,
            AmplitudeScreen.ResultScreen, AmplitudeNavAction.not_applicable, AmplitudeOtherAction.not_applicable);

        // Start the sequence that makes the points fly onto the score label and
        // then play the victory anim and show the winner screen.
        StartCoroutine(m_ResultScreen.Initialize(ShowVictoryOrTieScreen));
    }

    /// <summary>
    /// This path bypasses ShowVictoryOrTieScreen, so the winner screen and its MatchStop report are
    /// not reached when skipping.
    /// </summary>
    public void SkipGameResult()
    {
        MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.ResultScreen);
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game,
            AmplitudeScreen.ResultScreen,
            AmplitudeScreen.AchievementUnlockedScreen, AmplitudeNavAction.skip, AmplitudeOtherAction.not_applicable);
        ShowAchievementUnlockedScreen();
    }

    void ShowVictoryOrTieScreen()
    {
        MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.ResultScreen);

        List<CarcPlayer> winners = ScoreSystem.GetWinners();

        WinnerScreen winnerScreen = null;
        // Exactly one winner gets the solo screen; any other count, including zero, uses the tie
        // screen.
        if (winners.Count == 1)
        {
            winnerScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.VictoryScreenSolo) as WinnerScreen;
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game,
                AmplitudeScreen.ResultScreen,
                AmplitudeScreen.VictoryScreenSolo, AmplitudeNavAction.not_applicable, AmplitudeOtherAction.not_applicable);
        }
        else
        {
            winnerScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.TieScreen) as WinnerScreen;
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game,
                AmplitudeScreen.ResultScreen,
                AmplitudeScreen.TieScreen, AmplitudeNavAction.not_applicable, AmplitudeOtherAction.not_applicable);
        }

        //amplitude end match
        bool iAmAWinner = false;
        // The match counts as a victory when any winner is the local player; for example, a
        // two-way tie with the local player shows the tie screen and reports victory.
        for (int i = 0; i < winners.Count; i++)
        {
            if(winners[i].IsMeReally())
            {
                iAmAWinner = true;
            }
        }
        if(iAmAWinner)
        {
            MonoSingleton<AmplitudeManager>.Instance.MatchStop(AmplitudeEndGameReason.victory);
        }
        else
        {
            MonoSingleton<AmplitudeManager>.Instance.MatchStop(AmplitudeEndGameReason.defeat);
        }

        winnerScreen.Initialize(winners);
        winnerScreen.ShowScreen(() =>
        {
            MonoSingleton<ScreenManager>.Instance.RemoveScreen(winnerScreen);
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game,
            AmplitudeScreen.ResultScreen,
            AmplitudeScreen.AchievementUnlockedScreen, AmplitudeNavAction.not_applicable, AmplitudeOtherAction.not_applicable);
            ShowAchievementUnlockedScreen();
        });
    }

    /// <summary>
    /// Shows new achievements one at a time: each screen's close callback removes the first new
    /// achievement and calls this method again, until HasNewAchievement is false and the scoreboard
    /// follows. For example, two new achievements give two screens and then the scoreboard.
    /// </summary>
    void ShowAchievementUnlockedScreen()
    {
        if (!MonoSingleton<AchievementManager>.Instance.HasNewAchievement)
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game,
            AmplitudeScreen.AchievementUnlockedScreen,
            AmplitudeScreen.ScoreboardScreen, AmplitudeNavAction.skip, AmplitudeOtherAction.not_applicable);
            ShowScoreboardScreen();
            return;
        }
        

        //destroy the previous screen
        MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.ResultScreen);

        AchievementUnlockedScreen achievementUnlockedScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.AchievementUnlockedScreen) as AchievementUnlockedScreen;

        AchievementData achievementData = MonoSingleton<AchievementManager>.Instance.GetFirtsNewAchievement;
        
        MonoSingleton<AmplitudeManager>.Instance.AchievementUnlock(achievementData.m_Type);

        // The tint is the entry of GameManager.m_PlayerColor at the profile's favorite color
        // index.
        achievementUnlockedScreen.Initialize(achievementData.m_NameId, achievementData.m_Icon,
            MonoSingleton<GameManager>.Instance.m_PlayerColor[MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_FavoriteColor]);
        achievementUnlockedScreen.ShowScreen(() =>
        {
            MonoSingleton<ScreenManager>.Instance.RemoveScreen(achievementUnlockedScreen);

            MonoSingleton<AchievementManager>.Instance.RemoveFirtsNewAchievement();

            ShowAchievementUnlockedScreen();
        });
    }

    void ShowScoreboardScreen()
    {
        //Track amplitude Player_score
        MonoSingleton<AmplitudeManager>.Instance.PlayerScore();

        m_ScoreboardScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.ScoreboardScreen) as ScoreboardScreen;
        // Players are sorted by total score, highest first; OrderByDescending is stable, so tied
        // players keep their PlayersBySlotIndex order.
        m_ScoreboardScreen.Initialize(GameInfo.PlayersBySlotIndex.Values.Cast<CarcPlayer>().OrderByDescending(p => ScoreSystem.GetPlayerTotalScore(p)).ToList(),
                                      ScoreSystem);
    }

    IEnumerator UnloadAllInGameBundles(bool aRestartGame = false)
    {
        yield break;
    }

    /// <summary>
    /// Runs synchronously inside InitializeGame before any asset loading, and is virtual so
    /// subclasses can build their own set.
    /// </summary>
    protected virtual void CreateAllBaseComponents()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInstance::CreateAllBaseComponents");
        GameFlow = new GameFlow();
        GameFlow.Initialize();

        // Resets the tile manager and input listeners before the new board exists, so nothing from
        // a previous match stays registered.
        UnloadAllManagers();

        GameObject tBoardCopy = new GameObject("BoardCopyAI");
        m_BoardCopy = tBoardCopy.AddComponent<Board>();

        GameObject tBoardGraphCopy = new GameObject("BoardGraphCopyAI");
        m_BoardGraphCopy = tBoardGraphCopy.AddComponent<Board>();

        // The shared GameInfo is explicitly marked as not a tutorial for this kind of game.
        MonoSingleton<GameManager>.Instance.GameInfo.SetIsTutorial(false);
        if (!GameInfo.IsOnline)
        {
            // Local games restore state from the current local game data when present; every game
            // then goes through CheckFillGameStateFromBinary.
            if (MonoSingleton<GameManager>.Instance.CurrentLocalGameInfo.m_Data != null)
            {
                GameInfo.FillGameStateFromData(MonoSingleton<GameManager>.Instance.CurrentLocalGameInfo.m_Data.m_GameData);
            }
        }
        GameInfo.CheckFillGameStateFromBinary();

        // Built last, from the players of the state just filled in.
        ScoreSystem = new ScoreSystem(GameInfo.PlayersBySlotIndex.Values.Cast<CarcPlayer>().ToList());
    }

    protected void UnloadAllManagers()
    {
        MonoSingleton<TileManager>.Instance.ResetTileManager();

        MonoSingleton<InputManager>.Instance.ClearAllListeners();
    }

    /// <summary>
    /// Passes Board.CreateSoftCopy the m_BoardCopy object made in CreateAllBaseComponents and
    /// returns its result; GetBoardGraphCopy uses the second object, so the two callers never share
    /// one.
    /// </summary>
    public Board GetBoardCopy()
    {
        return Board.CreateSoftCopy(m_BoardCopy);
    }

    public Board GetBoardGraphCopy()
    {
        return Board.CreateSoftCopy(m_BoardGraphCopy);
    }

    protected virtual IEnumerator LoadGameComponentsCoroutine()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInstance::LoadGameComponentsCoroutine");
        //tile prefabs bundle must be loaded first, to initialize all existing shader options
        for (int i = 0; i < (int)EGameVersion.Last; ++i)
        {
            if (GameInfo.GameVersions.HasFlag(i))
            {
                yield return MonoSingleton<TileManager>.Instance.LoadTileMapTilesInstances((EGameVersion)i);
            }
        }
        MonoSingleton<TileManager>.Instance.SetTypeTileLeft(true);
        // The board is initialized only after all tile sets and the tile counter setting are in
        // place.
        yield return Board.Initialize();
    }

    void Update()
    {
        // A reload requested during the previous frame is handled before anything else and cleared
        // first, so ProcessErrorDuringMatch runs once.
        if (m_NeedToReloadGame)
        {
            m_NeedToReloadGame = false;
            MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch();
        }

        if (m_GameStarted)
            GameFlow.Update();

		// The clock refresh fires once the countdown goes below zero, so roughly every
		// UPDATE_PLAYER_TIME seconds plus one frame.
		if (m_GameStarted && MonoSingleton<GameManager>.Instance.GameInfo.IsOnline && MonoSingleton<ConnectionManager>.Instance.Connected)
        {
            if ( m_DelayUpdatePlayerClock < 0f)
            {
                MonoSingleton<NordadexManager>.Instance.DowManager.UpdatePlayerClock();
				m_DelayUpdatePlayerClock = UPDATE_PLAYER_TIME;
            }
            else
            {
                m_DelayUpdatePlayerClock -= Time.deltaTime;
            }
        }
        else if(m_GameStarted && MonoSingleton<GameManager>.Instance.GameInfo.IsOnline && !m_NeedToReloadGame)
        {
            if (!MonoSingleton<ConnectionManager>.Instance.Connected || MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.ConnectedPlayer == null)
            {
                if(m_DelayOnlineGameBrokenBackToMenu <= 0f)
                {
                    m_NeedToReloadGame = true;
                    m_DelayOnlineGameBrokenBackToMenu = WAIT_IN_ONLINE_GAME_BROKEN;
                    m_GameStarted = false;
                }
                else
                {
                    m_DelayOnlineGameBrokenBackToMenu -= Time.deltaTime;
                }
            }
            else
            {
                m_DelayOnlineGameBrokenBackToMenu = WAIT_IN_ONLINE_GAME_BROKEN;
            }
        }
    }

    /// <summary>
    /// After this the list exists and is empty, whether or not it was null before.
    /// </summary>
    public void ClearRegionToAnimClose()
    {
        if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
            Debug.Log("DEBUG GameInstance::ClearRegionToAnimClose");

        if (m_RegionToClose != null)
            m_RegionToClose.Clear();
        else
            m_RegionToClose = new List<Tuple<MeepleData, Region>>();
    }

    /// <summary>
    /// Pairs are appended with no duplicate check; the list is created first if missing.
    /// </summary>
    public void AddRegionToAnimClose(MeepleData aMeeple, Region aRegion)
    {
        if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
            Debug.Log("DEBUG GameInstance::AddRegionToAnimClose");

        if (m_RegionToClose == null)
            ClearRegionToAnimClose();

        m_RegionToClose.Add(new Tuple<MeepleData, Region>(aMeeple,aRegion));
    }

    /// <summary>
    /// Plays the queued pairs one after another. Each frame the loop either waits, while waitAnimFX
    /// is set, or moves the camera to the next meeple and, once it arrives, runs
    /// ShowMeepleNScoreFX, whose completion clears waitAnimFX and advances indexAnim. Count is read
    /// on every pass, so entries added meanwhile are also played.
    /// </summary>
    public IEnumerator StartAnimPointsCloseRegion(Action aAllPointsDistributed)
    {
        if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
            Debug.Log("DEBUG GameInstance::StartAnimPointsCloseRegion");

        yield return new WaitForEndOfFrame();

        bool waitAnimFX = false;
        int indexAnim = 0;
        // Maps a region GUID to the owner LocalPlayerIDs already scored on it. For region 7
        // holding two meeples of player 1 and one of player 2, the entries show score, no score,
        // then score.
        Dictionary<int, List<int>> tOwnerTreated = new Dictionary<int, List<int>>();
        bool tIsOwnerAlreadyTreated = false;

        while (indexAnim < m_RegionToClose.Count)
        {
            if (!waitAnimFX)
            {
                yield return new WaitForEndOfFrame();

                waitAnimFX = true;
                tIsOwnerAlreadyTreated = false;
                // The lambdas read indexAnim when they run rather than when they are created; this
                // works because indexAnim changes only in the completion callback, after they have
                // used it.
                MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove(m_RegionToClose[indexAnim].Item1.MeepleSlot.transform.position, () =>
                {
                    // this will handle the anims that are going to be redo by 0 points
                    if (tOwnerTreated.ContainsKey(m_RegionToClose[indexAnim].Item2.GUID) 
                        && tOwnerTreated[m_RegionToClose[indexAnim].Item2.GUID].Contains(m_RegionToClose[indexAnim].Item1.Owner.LocalPlayerID))
                    {
                        tIsOwnerAlreadyTreated = true;
                    }
                    if (m_RegionToClose[indexAnim].Item1 == null)
                    {
                        Debug.LogError("MeepleData is null");
                    }
                    if (m_RegionToClose[indexAnim].Item1.MeepleObject == null)
                    {
                        Debug.LogError("MeepleObject is null");
                    }
                    if (m_RegionToClose[indexAnim].Item2 == null)
                    {
                        Debug.LogError("Region is null");
                    }
                    ShowMeepleNScoreFX(m_RegionToClose[indexAnim].Item1, m_RegionToClose[indexAnim].Item2, () =>
                    {
                        if (!tOwnerTreated.ContainsKey(m_RegionToClose[indexAnim].Item2.GUID))
                        {
                            tOwnerTreated.Add(m_RegionToClose[indexAnim].Item2.GUID, new List<int>());
                            tOwnerTreated[m_RegionToClose[indexAnim].Item2.GUID].Add(m_RegionToClose[indexAnim].Item1.Owner.LocalPlayerID);
                        }
                        else if (!tOwnerTreated[m_RegionToClose[indexAnim].Item2.GUID].Contains(m_RegionToClose[indexAnim].Item1.Owner.LocalPlayerID))
                        {
                            tOwnerTreated[m_RegionToClose[indexAnim].Item2.GUID].Add(m_RegionToClose[indexAnim].Item1.Owner.LocalPlayerID);
                        }
                            

                        waitAnimFX = false;
                        indexAnim++;
                    },!tIsOwnerAlreadyTreated);
                });
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }

        }

        yield return new WaitForEndOfFrame();

        // Called after the last entry finishes; with an empty queue it still runs, after two
        // end-of-frame waits.
        aAllPointsDistributed.SafeInvoke();
    }

    /// <summary>
    /// Two paths chosen by the m_FullInGameAnim setting: without it, the meeple is returned and
    /// pooled, points spawned and aAnimCompleted called at once. With it, the meeple is tweened
    /// away before being returned and the points appear half a second later, independent of that
    /// tween.
    /// </summary>
    public void ShowMeepleNScoreFX(MeepleData aMeeple, Region aRegion, Action aAnimCompleted, bool aShowScoreAnimation = true)
    {
        if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
            Debug.Log("DEBUG GameInstance::ShowMeepleNScoreFX");

        if (!MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_FullInGameAnim)
        {
            aMeeple.Owner.ReturnMeepleToPlayer(aMeeple);

            // Pooling sits in a try, so a failure there only logs a warning and the method still
            // spawns points and calls aAnimCompleted.
            try
            {
                if (ApplicationManager.useDebugLog)
                    Debug.Log("DEBUG BUG_DESYNC_MEEPLE GameInstance::ShowMeepleNScoreFX 1 MeepleObject returns to Pool");

				MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(aMeeple.MeepleObject.gameObject);
                aMeeple.MeepleObject = null;
            }
            catch (System.Exception e)
            {
                if (ApplicationManager.useDebugLog)
                    Debug.LogWarning("GameInstance :: ShowMeepleNScoreFX WARNING : e = " + e);
            }

            if (aShowScoreAnimation)
            {
                // SpawnPointFX gets -1 when the meeple's owner is among GetRegionOwners and 0
                // otherwise; the animated path below makes the same choice.
                List<CarcPlayer> tRegionOwners = aRegion.GetRegionOwners();
                if (tRegionOwners.Contains(aMeeple.Owner))
                {
                    aRegion.SpawnPointFX(aMeeple, -1);
                }
                else
                {
                    aRegion.SpawnPointFX(aMeeple, 0);
                }
            }

            aAnimCompleted.SafeInvoke();
        }
        else
        {
            //ANIM FULL MATCH
        
            if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
                Debug.Log("DEBUG GameInstance::OnRegionClose Start Animation Meeple");
            if (aMeeple.MeepleObject.gameObject != null)
            {
                // The meeple's bounce animator is turned off so it cannot fight the tween that
                // follows.
                MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().SetActiveAnimator(
                                                   aMeeple.MeepleObject.gameObject.GetComponent<MeepleBounce>(), false);
            }
            LeanTween.delayedCall(0f, () =>
                {
                    if (ApplicationManager.useDebugLog)
                        Debug.Log("GameInstance::OnRegionClose LeanTween.delayedCall " + aRegion.GUID);

                    // In normal view the meeple rises 10 units; in bird view it instead grows by 5
                    // on each axis. Both use TileManager's abduction time and curve.
                    if (!MonoSingleton<GameManager>.Instance.CamTarget.IsBirdView)
                    {
                        LeanTween.move(aMeeple.MeepleObject.gameObject, aMeeple.MeepleObject.gameObject.transform.position + Vector3.up * 10f,
                                            MonoSingleton<TileManager>.Instance._TileDropAnimParam._MeepleAbductionTime).setEase(
                                            MonoSingleton<TileManager>.Instance._TileDropAnimParam._MeepleAlienAbductionCurve).setOnComplete(() =>
                                            {
                                                if (ApplicationManager.useDebugLog)
                                                    Debug.Log("GameInstance::OnRegionClose LeanTween.move " + aRegion.GUID);

                                                aMeeple.Owner.ReturnMeepleToPlayer(aMeeple);
                                                if (ApplicationManager.useDebugLog)
                                                    Debug.Log("DEBUG BUG_DESYNC_MEEPLE GameInstance::ShowMeepleNScoreFX 2 MeepleObject returns to Pool");

												MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(aMeeple.MeepleObject.gameObject);
                                                aMeeple.MeepleObject = null;

                                                aAnimCompleted.SafeInvoke();
                                            });
                    }
                    else
                    {
                        LeanTween.scale(aMeeple.MeepleObject.gameObject, aMeeple.MeepleObject.gameObject.transform.localScale + Vector3.one * 5f,
                                            MonoSingleton<TileManager>.Instance._TileDropAnimParam._MeepleAbductionTime).setEase(
                                            MonoSingleton<TileManager>.Instance._TileDropAnimParam._MeepleAlienAbductionCurve).setOnComplete(() =>
                                            {
                                                if (ApplicationManager.useDebugLog)
                                                    Debug.Log("GameInstance::OnRegionClose LeanTween.move " + aRegion.GUID);

                                                aMeeple.Owner.ReturnMeepleToPlayer(aMeeple);
                                                // The scale is reset before pooling so the reused
                                                // meeple object starts at normal size.
                                                aMeeple.MeepleObject.gameObject.transform.localScale = Vector3.one;
                                                
                                                if (ApplicationManager.useDebugLog)
                                                    Debug.Log("DEBUG BUG_DESYNC_MEEPLE GameInstance::ShowMeepleNScoreFX 3 MeepleObject returns to Pool");

												MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(aMeeple.MeepleObject.gameObject);
                                                aMeeple.MeepleObject = null;

                                                aAnimCompleted.SafeInvoke();
                                            });
                    }
                });

            if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
                Debug.Log("DEBUG GameInstance::OnRegionClose Start Animation Score");
            if (aShowScoreAnimation)
            {
                LeanTween.delayedCall(0.5f, () =>
                {
                    List<CarcPlayer> tRegionOwners = aRegion.GetRegionOwners();
                    if (tRegionOwners.Contains(aMeeple.Owner))
                    {
                        aRegion.SpawnPointFX(aMeeple, -1);
                    }
                    else
                    {
                        aRegion.SpawnPointFX(aMeeple, 0);
                    }
                });
            }
        }
        // The sound plays only for the main game, when the meeple's owner is the local human
        // player and the game state is not loading; it plays as soon as the animations begin,
        // without waiting for them.
        if (MonoSingleton<GameManager>.Instance.Game.IsMainThread)
            if (aMeeple.Owner.IsMe() && aMeeple.Owner.Agent.PlayerType == EPlayerType.Human)
                if (MonoSingleton<SoundManager>.IsInstantiated && MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading == false)
                    MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.FeatureCompleted);
    }

    /// <summary>
    /// Requests a reload when a server report for this game names the local player as active and
    /// first in next_player_ids, while the local state still has another current player and no game
    /// events are pending. The flag is checked first, so only one request can be pending; Update
    /// handles it on the next frame.
    /// </summary>
    private void OnReceiveGameList()
    {
        if (!m_NeedToReloadGame && GameStarted && MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails != null)
        {
            List<StatusReport> tInProgressUserGameList = MonoSingleton<NordadexManager>.Instance.DowManager.CurrentInProgressUserGameList;
            foreach (StatusReport tStatusReport in tInProgressUserGameList)
            {
                if (tStatusReport.game_id == MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails.game_id
                    && tStatusReport.active_player == tStatusReport.next_player_ids[0]
                    && GameInfo.GetMyOnlinePlayer() != null
                    && GameInfo.GetMyOnlinePlayer().LocalPlayerID == tStatusReport.active_player
                    && GameInfo.CurrentPlayer != null
                    && GameInfo.CurrentPlayer.LocalPlayerID != tStatusReport.next_player_ids[0]
                    && GameInfo.GameState.AllGameEventDone
                    && !GameInfo.GameState.HasGameEventTemp)
                {
                    if (ApplicationManager.useDebugLog)
                        Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInstance::OnReceiveGameList player has missed an event, reload game");
                    m_NeedToReloadGame = true;
                }
            }
        }
    }
}
