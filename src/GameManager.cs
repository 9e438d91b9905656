/*
 * Drives the move between menu and match: it starts local, online and tutorial games, resumes
 * saved or server-held games, accepts private-game invitations and tears a running match down
 * again. Every load request shares the IsLoadingGame flag, so a second request returns early until
 * the first one ends. Online resumes also share m_GameIDNeedUpdate and m_NbReceiveGameUpdate while
 * they wait for the server's game list. When a match is already running, QuitGameCoroutine first
 * clears pools, quits the GameInstance and returns to the menu scene, and only then does the new
 * load begin. Connection, error and invitation events are routed here to abort loads, show popups
 * or quit, and Update ticks the clocks only for a connected online game.
 */
using System.Collections;
using System.Collections.Generic;
using allalor.screenmanager;
using UnityEngine;

public class GameManager : MonoSingleton<GameManager> {
	/// <summary>
	/// Flags that some internal event logging should be performed.
	/// </summary>
	public bool m_InternalAILog;

	public Color[] m_PlayerColor;

	public float[] m_TileSectionAlphaBlendPerColor;

	public const int MAX_PLAYERS = 6;
	public const int MAX_RECEIVE_GAME_UPDATE = 2;

	/// <summary>
	/// While this is above -1, SaveLocalGame writes nothing, so a game loaded at a chosen round
	/// never replaces the player's save file.
	/// </summary>
	public int Cheat_LoadRound = -1;

	/// <summary>
	/// Id of the online game whose data has been requested from the server. The value -1 means no
	/// request is pending, and IsLoadingOnlineGame tests for that value.
	/// </summary>
	private long m_GameIDNeedUpdate = -1;
	/// <summary>
	/// Retry budget shared by both game-list handlers. It is lowered by one each time a list
	/// arrives without the awaited game, and it is set back to MAX_RECEIVE_GAME_UPDATE once a
	/// request ends.
	/// </summary>
	private int m_NbReceiveGameUpdate = MAX_RECEIVE_GAME_UPDATE;

	public EPlayerType[] m_PlayersSetting;
	public EPlayerClockTimeFormat m_DefaultPlayerClockFormat;

	public PoolCreator PoolCreatorGame;
	public PoolCreator PoolCreatorMenu;

	public CarcGameInfo GameInfo { get; set; }
	public GameInstance Game { get; private set; }
	public CameraTarget CamTarget { get; set; }

	public Color m_RobotSwapActiveColor;
	public Color m_RobotSwapInactiveColor;
	public Color m_FriendPresentActiveColor;
	public Color m_FriendPresentInactiveColor;

	public Color m_DotOnlineColor;
	public Color m_DotOfflineColor;
	public Color[] m_PlayerPanelBackGroundColor;

	public List<int> m_KarmaLevel;

	public ExpansionData[] m_ExpansionData;

	public SaveGameDataManager.SaveGameStruct CurrentLocalGameInfo { get; set; }

	public OnlineVersionChecker OnlineVersionChecker { get; private set; }

	private bool m_GamePaused = false;

	/// <summary>
	/// To handle timer based on unscale delta time.
	/// </summary>
	public CarcaTimer m_CarcaTimer;


	public bool GamePaused { get { return m_GamePaused; } }
	
	public bool IsLoadingGame { get; private set; }
	/// <summary>
	/// True only between the point where a request stores a game id in m_GameIDNeedUpdate and the
	/// point where a list handler or AbortResumeOnline clears it. The disconnect handlers use it to
	/// abort only a pending server request and leave other loads alone.
	/// </summary>
	public bool IsLoadingOnlineGame {
		get {
			return IsLoadingGame && m_GameIDNeedUpdate > -1;
		}
	}
	
	// meeple and sacred place distribution!
	public const int MAX_MEEPLE_FOLLOWER_COUNT = 7;
	public const int MAX_MEEPLE_ABBOT_COUNT = 1;
	public const int MAX_MEEPLE_BIG_FOLLOWER_COUNT = 1;
	public const int MAX_MEEPLE_PIG_COUNT = 1;
	public const int MAX_MEEPLE_BUILDER_COUNT = 1;

	public const float ABOVE_TILE_FX_HEIGHT_BIRD_VIEW = 0.5f;
	public const float ABOVE_TILE_FX_HEIGHT_NORMAL_VIEW = 0.1f;

	public const float GAME_ROTATION = 45.0f;

	public const string SAVEGAME_FILENAME = "SaveGame";
	public const string SAVEGAME_PATH = "SaveGame";

	public int Cheat_NbMaxTileInGame = 0;
	public int Cheat_IndexRound = 0;

	private bool m_ErrorReloadPopupDisplayed = false;
	
	protected const string FILE_NAME = "Debug_EventMessage.txt";

	protected override void Init() {
		// create a game info for the main gamemanager scene so we can easily debug information
		GameInfo = new CarcGameInfo("GameManager");
		// The NordadexManager shares this same GameInfo object, so later Reset calls on it are seen
		// there too.
		MonoSingleton<NordadexManager>.Instance.GameInfo = GameInfo;

		// Invitations arrive through DowManager rather than the event manager. Dispose removes
		// this subscription.
		MonoSingleton<NordadexManager>.Instance.DowManager.OnReceiveGameInvite += OnReceiveGameInvite;

		// Losing the server connection only matters here while an online load is waiting for data.
		// In that case OnDisconnectedFromServerEvent aborts the load.
		MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnDisconnectedFromServerEvent, OnDisconnectedFromServerEvent);
		// Two handlers listen to the same reconnect-failure event. This one aborts a pending
		// online load, and the next one quits a match that has already started.
		MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnCantReconnectToServerEvent, OnReconnectedToServerError);
		MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnCantReconnectToServerEvent, OnCantReconnectToServerEvent);
		// Nordadex errors go through a filter, and only GameServer_ConnectionFailed is treated
		// like a failed reconnect.
		MonoSingleton<GenericEventManager>.Instance.AddListener<EErrorNordadex>(EGlobalEvent.OnNordadexError, OnReconnectedToServerNordadexError);


		OnlineVersionChecker = new OnlineVersionChecker();

		// The menu pool is created only after every manager reports ready, one frame later (see
		// WaitAllManagerIsReady).
		StartCoroutine(WaitAllManagerIsReady());

		// The timer is only advanced from Update, and only during a connected online game.
		m_CarcaTimer = new CarcaTimer();
		m_CarcaTimer.Start();
	}


	/// <summary>
	/// Marks the game paused and drops GameInfo, which makes Update skip its clock work from then
	/// on. It also removes the invite handler added in Init.
	/// </summary>
	public void Dispose() {
		m_GamePaused = true;
		GameInfo = null;
		MonoSingleton<NordadexManager>.Instance.DowManager.OnReceiveGameInvite -= OnReceiveGameInvite;
	}

	/// <summary>
	/// Waits for the base readiness check, then waits one more end of frame before it fills the
	/// menu pool.
	/// </summary>
	protected override IEnumerator WaitAllManagerIsReady() {
		yield return base.WaitAllManagerIsReady();
		yield return new WaitForEndOfFrame();

		PoolCreatorMenu.InitPool();
	}

	/// <summary>
	/// Loads a local save. If a match is running, it quits that match first; if that match is
	/// online, it also leaves it on the server. When the caller requests a load while another is in
	/// progress, the request is dropped and only a warning is logged.
	/// </summary>
	public void ResumeLocalGame(SaveGameDataManager.SaveGameStruct aSaveGame) {
		if (IsLoadingGame) {
			if (ApplicationManager.useDebugLog) {Debug.LogWarning(Time.frameCount + GetGameID() + " GameManager::ResumeLocalGame already loading game");}
			return;
		}
		IsLoadingGame = true;
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + GetGameID() + " GameManager :: ResumeLocalGame");}
		// Open loading screen
		BaseScreen loadingScreen = ScreenManager.Instance.GetScreen(EScreen.LoadingScreen);
		if (loadingScreen == null) {
			loadingScreen = ScreenManager.Instance.AttachScreen(EScreen.LoadingScreen) as LoadingScreen;
		}
		if (Game != null) {
			if (GameInfo.IsOnline) {
				MonoSingleton<NordadexManager>.Instance.DowManager.QuitLobbyOrGame();
			}
			// Stops any quit or request coroutine that is still running, so only one teardown runs
			// before the new load.
			StopAllCoroutines();
			StartCoroutine(DoQuitGameBeforeResumeLocal(aSaveGame));
		} else {
			OnReadyToResumeLocal(aSaveGame);
		}
	}

	/// <summary>
	/// Runs the full teardown with EScreen.None, so no menu screen is attached and GameInfo is not
	/// reset there. OnReadyToResumeLocal resets it itself.
	/// </summary>
	private IEnumerator DoQuitGameBeforeResumeLocal(SaveGameDataManager.SaveGameStruct aSaveGame) {
		//Clean game
		yield return StartCoroutine(QuitGameCoroutine(EScreen.None));
		OnReadyToResumeLocal(aSaveGame);
	}

	/// <summary>
	/// The save's file name becomes CurrentSaveGame here, so SaveLocalGame later writes back to the
	/// same file it loaded from.
	/// </summary>
	private void OnReadyToResumeLocal(SaveGameDataManager.SaveGameStruct aSaveGame) {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + GetGameID() + " GameManager :: OnReadyToResumeLocal");}
		GameInfo.Reset("GameManager");
		CurrentLocalGameInfo = aSaveGame;
		MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame = aSaveGame.m_StorageFile.FileName;
		Internal_LoadGame();
	}

	/// <summary>
	/// Resumes a server-held game by id. It clears the local save name, quits any running match,
	/// then asks the server for fresh game data. The load continues in OnReceiveAUserGameEvent once
	/// the user game list arrives.
	/// </summary>
	public void ResumeOnlineGame(long aGameId) {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + GetGameID() + " GameManager :: ResumeOnlineGame : aGameId = " + aGameId);}
		if (IsLoadingGame) {
			if (ApplicationManager.useDebugLog) {Debug.LogWarning("GameManager :: ResumeOnlineGame already loading game");}
			
			return;
		}
		IsLoadingGame = true;
		// Open loading screen
		BaseScreen loadingScreen = ScreenManager.Instance.GetScreen(EScreen.LoadingScreen);
		if (loadingScreen == null) {
			loadingScreen = ScreenManager.Instance.AttachScreen(EScreen.LoadingScreen) as LoadingScreen;
		}
		// With no current save name, any later SaveLocalGame call logs a warning and writes
		// nothing, so the last local save is not written over.
		MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame = null;

		if (Game != null) {
			if (GameInfo.IsOnline) {
				MonoSingleton<NordadexManager>.Instance.DowManager.QuitLobbyOrGame();
			}
			StopAllCoroutines();
			StartCoroutine(DoQuitGameBeforeResumeOnline(aGameId));
		} else {
			StartCoroutine(Wait_RequestOnlineGameData(aGameId));
		}
	}

	/// <summary>
	/// The two-second pause after teardown gives the connection time to recover before the data
	/// request is sent.
	/// </summary>
	private IEnumerator DoQuitGameBeforeResumeOnline(long aGameId) {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + GetGameID() + " ROBIN_RESUME GameManager::DoQuitGameBeforeResumeOnline for next game:" + aGameId);}
		if (!ScreenManager.Instance.ScreenExist(EScreen.LoadingScreen)) {
			ScreenManager.Instance.AttachScreen(EScreen.LoadingScreen);
		}
		//Clean game
		yield return StartCoroutine(QuitGameCoroutine(EScreen.None));
		//Wait & manage connection (give some time to reconnect)
		yield return new WaitForSeconds(2);

		//Request Game data from server
		yield return StartCoroutine(Wait_RequestOnlineGameData(aGameId));
	}

	/// <summary>
	/// Stores the awaited id and subscribes to the user game list before it sends the request, so
	/// the reply cannot arrive unheard. IsLoadingOnlineGame becomes true from this point on.
	/// </summary>
	private IEnumerator Wait_RequestOnlineGameData(long aGameId) {
		
		if (!ScreenManager.Instance.ScreenExist(EScreen.LoadingScreen)) {
			ScreenManager.Instance.AttachScreen(EScreen.LoadingScreen);
		}

		if (ApplicationManager.useDebugLog && MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails != null) {Debug.Log(Time.frameCount + GetGameID() + " ROBIN_RESUME GameManager::Wait_RequestOnlineGameData current" + MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails.game_id);}
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + GetGameID() + " ROBIN_RESUME GameManager::Wait_RequestOnlineGameData request" + aGameId);}
		yield return new WaitForSeconds(1); //HACK FIX RESUME GAME FINISHED (GameUser is not remove from GameStatus with hack)
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + GetGameID() + " ROBIN_RESUME GameManager::Wait_RequestOnlineGameData wait finish");}
		m_GameIDNeedUpdate = aGameId;
		MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveAUserGameEvent);
		MonoSingleton<NordadexManager>.Instance.DowManager.GetUpdatedGameData(aGameId);
	}


	/// <summary>
	/// Handles each user game list that arrives during an online resume. It looks for the awaited
	/// id in the ongoing-games list. When the id is missing, the handler waits for further lists;
	/// when the game is found, it either refuses a finished game or rejoins it and loads the scene.
	/// </summary>
	private void OnReceiveAUserGameEvent() {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + GetGameID() + "  GameManager::OnReceiveAUserGameEvent");}
		if (ApplicationManager.useDebugLog && MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails != null) {Debug.Log(Time.frameCount +GetGameID()+" ROBIN_RESUME GameManager::OnReceiveAUserGameEvent current" + MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails.game_id);}

		com.zenmerix.async.StatusReport gameStatus = null;
		for (int i = 0; i < MonoSingleton<NordadexManager>.Instance.GetOnlineGameOnGoing.Count; i++) {
			if (MonoSingleton<NordadexManager>.Instance.GetOnlineGameOnGoing[i].game_id == m_GameIDNeedUpdate) {
				gameStatus = MonoSingleton<NordadexManager>.Instance.GetOnlineGameOnGoing[i];
				break;
			}
		}

		// Retry example with MAX_RECEIVE_GAME_UPDATE = 2: the first list without the game lowers
		// the counter to 1, and the second lowers it to 0. The third list takes this branch,
		// returns to the main menu and then falls through to the reset below, so the listener is
		// removed.
		if(gameStatus == null && m_NbReceiveGameUpdate <= 0) {
			if (ApplicationManager.useDebugLog && MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails != null) {Debug.Log(Time.frameCount + GetGameID() + " ROBIN_RESUME GameManager::OnReceiveAUserGameEvent back to main menu, not receive update from: " + m_NbReceiveGameUpdate);}
			List<EScreen> listScreenToHide = new List<EScreen>() { EScreen.NotificationScreen };
			ScreenManager.Instance.RemoveAllScreen(listScreenToHide);
			ScreenManager.Instance.AttachScreen(EScreen.MainMenuScreen);
			ScreenManager.Instance.AttachScreen(EScreen.AuthenticationConnectedPopup, EScreen.None, false);
			IsLoadingGame = false;
		}
		if(gameStatus == null && m_NbReceiveGameUpdate > 0) {
			if (ApplicationManager.useDebugLog && MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails != null) {Debug.Log(Time.frameCount + GetGameID() + " ROBIN_RESUME GameManager::OnReceiveAUserGameEvent wait next update from: " + m_NbReceiveGameUpdate);}
			m_NbReceiveGameUpdate--;
			return;
		}

		// Reached on success or after giving up. Restoring the budget and the -1 sentinel ends the
		// pending state that IsLoadingOnlineGame reports.
		m_NbReceiveGameUpdate = MAX_RECEIVE_GAME_UPDATE;
		m_GameIDNeedUpdate = -1;
		if (ApplicationManager.useDebugLog && gameStatus != null) {Debug.Log(Time.frameCount +GetGameID()+" ROBIN_RESUME GameManager::OnReceiveAUserGameEvent receive" + gameStatus.game_id);}
		MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveAUserGameEvent);
		
		if (gameStatus != null) {
			// Finished, confirmed-finished and canceled games cannot be rejoined, so the player is
			// sent back to the main menu and the loading flag is cleared.
			if (gameStatus.status == com.zenmerix.async.GameStatus.finished || gameStatus.status == com.zenmerix.async.GameStatus.finished_confirmed || gameStatus.status == com.zenmerix.async.GameStatus.canceled) {
				if (ApplicationManager.useDebugLog) {Debug.LogWarning(Time.frameCount +GetGameID() + " GameManager :: OnReceiveAUserGameEvent WARNING! Cannot load this game because the current status is: " + gameStatus.status);}
				List<EScreen> listScreenToHide = new List<EScreen>() { EScreen.NotificationScreen };
				ScreenManager.Instance.RemoveAllScreen(listScreenToHide);
				ScreenManager.Instance.AttachScreen(EScreen.MainMenuScreen);
				ScreenManager.Instance.AttachScreen(EScreen.AuthenticationConnectedPopup, EScreen.None, false);
				IsLoadingGame = false;
				return;
			}
			
			// GameInfo is reset before it is marked online, because Reset would otherwise undo the
			// online flag.
			GameInfo.Reset("GameManager");
			GameInfo.IsOnline = true;

			MonoSingleton<NordadexManager>.Instance.DowManager.RejoinGame(gameStatus);
			Internal_LoadGame();
		} else {
			if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount +GetGameID()+" ROBIN_RESUME GameManager::OnReceiveAUserGameEvent aGameStatus is Null") ;}
		}
	}

	/// <summary>
	/// Cancels a pending online load. It removes both the resume listener and the private-game
	/// listeners, restores the shared retry state and returns to the main menu. A no-connection
	/// popup is shown unless a generic popup is already open.
	/// </summary>
	public void AbortResumeOnline() {
		CleanPrivateListener();
		MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveAUserGameEvent);

		List<EScreen> listScreenToHide = new List<EScreen>() { EScreen.NotificationScreen };
		ScreenManager.Instance.RemoveAllScreen(listScreenToHide);
		ScreenManager.Instance.AttachScreen(EScreen.MainMenuScreen);
		ScreenManager.Instance.AttachScreen(EScreen.AuthenticationConnectedPopup, EScreen.None, false);
		m_NbReceiveGameUpdate = MAX_RECEIVE_GAME_UPDATE;
		m_GameIDNeedUpdate = -1;
		GameInfo.Reset("GameManager");
		IsLoadingGame = false;

		if (ScreenManager.Instance.GetScreen(EScreen.GenericPopup) == null) {
			GenericPopup.Show("CARC_ERROR_MAIN_MENU_POPUP_NO_CONNECTION", ELocalizationSection.Error_msg, GenericPopup.EPopupButtons.Ok, (result => {
			}));
		}
	}


	/// <summary>
	/// Writes the current state of a local game to the file named by CurrentSaveGame. Online games,
	/// games loaded at a chosen round and a missing file name all skip the write.
	/// </summary>
	public void SaveLocalGame(bool aResetSaveGamePath = true) {
		if (Cheat_LoadRound <= -1) {
			if (GameInfo != null && !GameInfo.IsOnline) {
				string sGameDataToSave = GameInfo.CarcGameState.GetSaveGameData();
				string currentSave = MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame;
				if (!string.IsNullOrEmpty(currentSave)) {
					MonoSingleton<IglooSaveGameManager>.Instance.SaveGame(currentSave, sGameDataToSave, aResetSaveGamePath);
				} else {
					Debug.LogWarning("GameManager :: SaveLocalGame WARNING : Invalid filename, game cannot be saved!");
				}
			}
		} else {
			Debug.Log("GameManager :: SaveLocalGame no save current game, load with cheat");
		}
	}

	/// <summary>
	/// Joins a private game from an invitation. Join success and denial listeners are added first,
	/// and any running match is left; a local match is saved and its save name cleared before the
	/// switch. The server data request is then handled by OnReceiveAUserGameEventForPrivateGame.
	/// </summary>
	public void AccepteInvitePrivateGame(long aGameId) {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + " GameManager :: ResumeOnlineGame : aGameId = " + aGameId);}
		if (IsLoadingGame) {
			if (ApplicationManager.useDebugLog) {Debug.LogWarning("GameManager :: AccepteInvitePrivateGame already loading game");}
			return;
		}
		MonoSingleton<GenericEventManager>.Instance.AddListener<com.zenmerix.Player>(EGlobalEvent.OnPlayerJoinedLobby, OnPlayerJoinedPrivateSucess);
		MonoSingleton<GenericEventManager>.Instance.AddListener<com.zenmerix.async.LobbyJoinDeniedRequest.JoinError>(EGlobalEvent.OnPlayerJoinLobbyDenied, OnPlayerJoinedPrivateFailed);
		// Remove other popup
		List<EScreen> listScreen = new List<EScreen>() { EScreen.NotificationScreen };
		ScreenManager.Instance.RemoveAllScreen(listScreen);

		IsLoadingGame = true;
		// Open loading screen
		BaseScreen loadingScreen = ScreenManager.Instance.GetScreen(EScreen.LoadingScreen);
		if (loadingScreen == null) {
			loadingScreen = ScreenManager.Instance.AttachScreen(EScreen.LoadingScreen) as LoadingScreen;
		}
		// Leaves the online lobby or game even when no match instance exists, for example while
		// waiting in a lobby.
		if (GameInfo.IsOnline) {
			MonoSingleton<NordadexManager>.Instance.DowManager.QuitLobbyOrGame();
		}
		if (Game != null) {
			if (!GameInfo.IsOnline) {
				SaveLocalGame();
				MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame = null;
			}
			StopAllCoroutines();
			StartCoroutine(DoQuitGameBeforeAcceptePrivateGame(aGameId));
		} else {
			RequestOnlineGameDataAcceptePrivateGame(aGameId);
		}
	}

	private IEnumerator DoQuitGameBeforeAcceptePrivateGame(long aGameId) {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + " ONLINE GameManager::DoQuitGameBeforeAcceptePrivateGame:" + aGameId);}

		//Clean game
		yield return StartCoroutine(QuitGameCoroutine(EScreen.None));
		//Wait & manage connection (give some time to reconnect)
		yield return new WaitForSeconds(2);
		//Request Game data from server
		RequestOnlineGameDataAcceptePrivateGame(aGameId);
	}


	/// <summary>
	/// Uses the same shared id and retry counter as the resume path, but a separate list handler.
	/// </summary>
	private void RequestOnlineGameDataAcceptePrivateGame(long aGameId) {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + " ONLINE GameManager::RequestOnlineGameDataAcceptePrivateGame:" + aGameId);}
		m_GameIDNeedUpdate = aGameId;
		MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveAUserGameEventForPrivateGame);
		MonoSingleton<NordadexManager>.Instance.DowManager.GetUpdatedGameData(aGameId);
	}

	/// <summary>
	/// Same three-list retry rule as OnReceiveAUserGameEvent, but this handler searches every game
	/// of the user rather than only ongoing ones. On success, it builds the player list from the
	/// server status and accepts the invitation.
	/// </summary>
	private void OnReceiveAUserGameEventForPrivateGame() {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + " DOWManager::OnReceiveAUserGameEventForPrivate status:" +  m_GameIDNeedUpdate);}
		
		com.zenmerix.async.StatusReport gameStatus = null;
		for (int i = 0; i < MonoSingleton<NordadexManager>.Instance.DowManager.CurrentUserAllGameList.Count; i++) {
			if (MonoSingleton<NordadexManager>.Instance.DowManager.CurrentUserAllGameList[i].game_id == m_GameIDNeedUpdate) {
				gameStatus = MonoSingleton<NordadexManager>.Instance.DowManager.CurrentUserAllGameList[i];
				break;
			}
		}
		if (gameStatus == null && m_NbReceiveGameUpdate <= 0) {
			if (ApplicationManager.useDebugLog && MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails != null) { Debug.Log(Time.frameCount + GetGameID() + " ROBIN_RESUME GameManager::OnReceiveAUserGameEvent back to main menu, not receive update from: " + m_NbReceiveGameUpdate); }
			List<EScreen> listScreenToHide = new List<EScreen>() { EScreen.NotificationScreen };
			ScreenManager.Instance.RemoveAllScreen(listScreenToHide);
			ScreenManager.Instance.AttachScreen(EScreen.MainMenuScreen);
			ScreenManager.Instance.AttachScreen(EScreen.AuthenticationConnectedPopup, EScreen.None, false);
			IsLoadingGame = false;
		}
		if (gameStatus == null && m_NbReceiveGameUpdate > 0) {
			if (ApplicationManager.useDebugLog && MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails != null) { Debug.Log(Time.frameCount + GetGameID() + " ROBIN_RESUME GameManager::OnReceiveAUserGameEvent wait next update from: " + m_NbReceiveGameUpdate); }
			m_NbReceiveGameUpdate--;
			return;
		}

		m_NbReceiveGameUpdate = MAX_RECEIVE_GAME_UPDATE;
		m_GameIDNeedUpdate = -1;
		MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveAUserGameEventForPrivateGame);
		// After giving up, nothing more happens here. The main-menu branch above has already run.
		if (gameStatus == null) {
			return;
		}
		if (gameStatus.status == com.zenmerix.async.GameStatus.finished || gameStatus.status == com.zenmerix.async.GameStatus.finished_confirmed || gameStatus.status == com.zenmerix.async.GameStatus.canceled) {
			Debug.LogWarning("DOWManager :: OnReceiveAUserGameEventForPrivate WARNING! Cannot load this game because the current status is: " + gameStatus.status);
			List<EScreen> listScreenToHide = new List<EScreen>() { EScreen.NotificationScreen };
			ScreenManager.Instance.RemoveAllScreen(listScreenToHide);
			ScreenManager.Instance.AttachScreen(EScreen.MainMenuScreen);
			ScreenManager.Instance.AttachScreen(EScreen.AuthenticationConnectedPopup, EScreen.None, false);
			IsLoadingGame = false;
			return;
		}

		// GameInfo is reset before it is marked online, because Reset would otherwise undo the
		// online flag.
		GameInfo.Reset("GameManager");
		GameInfo.IsOnline = true;

		//fill online data
		for (int i = 0; i < gameStatus.players.Count; i++) {
			if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount +" DEBUG AGENT ResumeListGame::OnReceiveAUserGameEvent add players" + gameStatus.players[i].name);}

			CarcPlayer carcPlayer = new CarcPlayer(gameStatus.players[i]);


			// A player whose clock has reached zero or below is treated like one who forfeited.
			bool forfeited = false;
			for (int j = 0; j < gameStatus.clock.Count; j++) {
				if (gameStatus.clock[j].player_id == gameStatus.players[i].id && gameStatus.clock[j].clock.remaining <= 0) {
					forfeited = true;
					break;
				}
			}
			// Other players who forfeited, left or timed out are given a medium AI agent so the
			// game can go on. The local player always keeps a human agent.
			if ((gameStatus.forfeiters.Contains(gameStatus.players[i].id) || gameStatus.left_players.Contains(gameStatus.players[i].id) || forfeited)
				&& MonoSingleton<NordadexManager>.Instance.DowManager.GetMyPlayer().id != gameStatus.players[i].id) {
				carcPlayer.Agent = new AIAgent(EAILevel.Medium);
			} else {
				carcPlayer.Agent = new HumanAgent();
			}
			MonoSingleton<GameManager>.Instance.GameInfo.AddPlayer(carcPlayer);
		}
		MonoSingleton<NordadexManager>.Instance.DowManager.ServerConnection.SwitchedToGameRequest(gameStatus.game_id);
		MonoSingleton<NordadexManager>.Instance.DowManager.ServerConnection.AcceptInvitation(gameStatus.game_id);

		// The loading flag is cleared without a scene change. The lobby screen opens later, when
		// the join-success event fires.
		IsLoadingGame = false;
	}

	/// <summary>
	/// Both join listeners are removed on success and on denial, so each invitation gets exactly
	/// one reply.
	/// </summary>
	private void OnPlayerJoinedPrivateSucess(com.zenmerix.Player aPlayer) {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + " ONLINE GameManager::PlayerJoinSuccess InGame Scene:" + (MonoSingleton<GameManager>.Instance.Game != null).ToString());}
		MonoSingleton<GenericEventManager>.Instance.RemoveListener<com.zenmerix.Player>(EGlobalEvent.OnPlayerJoinedLobby, OnPlayerJoinedPrivateSucess);
		MonoSingleton<GenericEventManager>.Instance.RemoveListener<com.zenmerix.async.LobbyJoinDeniedRequest.JoinError>(EGlobalEvent.OnPlayerJoinLobbyDenied, OnPlayerJoinedPrivateFailed);
		// Only set, will be reseted on escape
		MonoSingleton<GameManager>.Instance.GameInfo.IsPrivate = true;
		// Remove other popup
		List<EScreen> listScreen = new List<EScreen>() { EScreen.NotificationScreen};
		ScreenManager.Instance.RemoveAllScreen(listScreen);
		ScreenManager.Instance.AttachScreen(EScreen.MainMenuScreen);
		ScreenManager.Instance.AttachScreen(EScreen.LobbyPrivate, EScreen.AuthenticationConnectedPopup, null);
	}

	private void OnPlayerJoinedPrivateFailed(com.zenmerix.async.LobbyJoinDeniedRequest.JoinError aCause) {
		if (ApplicationManager.useDebugLog) { Debug.LogError(Time.frameCount + " ONLINE GameManager::OnPlayerJoinedPrivateFailed:" + aCause); }

		MonoSingleton<GenericEventManager>.Instance.RemoveListener<com.zenmerix.Player>(EGlobalEvent.OnPlayerJoinedLobby, OnPlayerJoinedPrivateSucess);
		MonoSingleton<GenericEventManager>.Instance.RemoveListener<com.zenmerix.async.LobbyJoinDeniedRequest.JoinError>(EGlobalEvent.OnPlayerJoinLobbyDenied, OnPlayerJoinedPrivateFailed);
		List<EScreen> listScreen = new List<EScreen>() { EScreen.NotificationScreen };
		ScreenManager.Instance.RemoveAllScreen(listScreen);
		ScreenManager.Instance.AttachScreen(EScreen.MainMenuScreen);
		ScreenManager.Instance.AttachScreen(EScreen.AuthenticationConnectedPopup, EScreen.None, false);
	}

	/// <summary>
	/// Removes every listener that the private-invitation path may have left behind.
	/// AbortResumeOnline calls it.
	/// </summary>
	public void CleanPrivateListener() {
		MonoSingleton<GenericEventManager>.Instance.RemoveListener<com.zenmerix.Player>(EGlobalEvent.OnPlayerJoinedLobby, OnPlayerJoinedPrivateSucess);
		MonoSingleton<GenericEventManager>.Instance.RemoveListener<com.zenmerix.async.LobbyJoinDeniedRequest.JoinError>(EGlobalEvent.OnPlayerJoinLobbyDenied, OnPlayerJoinedPrivateFailed);
		MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveAUserGameEventForPrivateGame);
	}

	/// <summary>
	/// Cancels any running load or quit coroutine before tearing the match down, so two teardowns
	/// never overlap.
	/// </summary>
	public void QuitGame(EScreen aScreenToLoad = EScreen.MainMenuScreen) {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + " GameManager::QuitGame to " + aScreenToLoad);}
		StopAllCoroutines();
		StartCoroutine(QuitGameCoroutine(aScreenToLoad));
	}

	/// <summary>
	/// Teardown order: show the loading screen and wait one second if it was not open, then clear
	/// game pools, let the GameInstance quit, reset GameInfo only when going to the main menu, and
	/// load the menu scene. After that it attaches the target screen above the main menu unless the
	/// target is EScreen.None, and removes the loading screen.
	/// </summary>
	private IEnumerator QuitGameCoroutine(EScreen aScreenToLoad) {

		if (!ScreenManager.Instance.ScreenExist(EScreen.LoadingScreen)) {
			ScreenManager.Instance.AttachScreen(EScreen.LoadingScreen);
			yield return new WaitForSeconds(1.0f);
		}

		if (PoolCreatorGame != null) {
			PoolCreatorGame.ClearPools();
		} else {
			if (ApplicationManager.useDebugLog) {Debug.LogError("GameManager::QuitGameCoroutine PoolCreatorGame == null");}
		}

		if (Game != null) {
			// Yields on the game's own quit routine so that game objects are gone before the scene
			// changes.
			yield return Game.QuitGame();
		} else {
			if (ApplicationManager.useDebugLog) {Debug.LogError("GameManager::QuitGameCoroutine Game == null");}
			yield return new WaitForSeconds(1.0f);
		}


		if(aScreenToLoad == EScreen.MainMenuScreen) {
			if (GameInfo != null) {
				GameInfo.Reset("GameManager");
			} else {
				if (ApplicationManager.useDebugLog) {Debug.LogError("GameManager::QuitGameCoroutine GameInfo == null");}
			}
		}


		yield return StartCoroutine(MonoSingleton<GameSceneManager>.Instance.ChangeSceneWithoutTransitionAsync(EScene.MenuScene));
 
		// EScreen.None is used by the resume and invitation paths, which open their own screens
		// afterwards.
		if (aScreenToLoad != EScreen.None) {
			ScreenManager.Instance.AttachScreen(EScreen.MainMenuScreen);
			ScreenManager.Instance.AttachScreen(aScreenToLoad);
		}

		// remove loading from mainmenu if any
		if (ScreenManager.Instance.ScreenExist(EScreen.LoadingScreen)) {
			ScreenManager.Instance.RemoveScreen(EScreen.LoadingScreen);
		}
	}

	/// <summary>
	/// Recovers from an error during a match. For an online match, it offers a reload of the same
	/// game when a player and a game id are known; otherwise it offers a return to the menu. A
	/// local match is saved and then closed, and with no match at all it just returns to the menu.
	/// </summary>
	public void ProcessErrorDuringMatch() {
		if (ApplicationManager.useDebugLog) { Debug.Log(Time.frameCount + GetGameID() + " GameManager::ProcessErrorDuringMatch"); }
		if (Game != null) {
			if (GameInfo.IsOnline) {
				// The flag stops a second error popup from stacking while the first is open. The
				// popup's callback clears it again.
				if (!m_ErrorReloadPopupDisplayed) {
					if (ApplicationManager.useDebugLog) { Debug.Log(Time.frameCount + GetGameID() + " GameManager::ProcessErrorDuringMatch display error popup"); }
					m_ErrorReloadPopupDisplayed = true;
					// A reload needs a logged-in player and a game id above 0; otherwise only a
					// return to the menu is possible.
					if (MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.ConnectedPlayer != null && MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails != null && MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails.game_id > 0) {
						GenericPopup.Show("CARC_ERROR_GENERIC_RELOAD", ELocalizationSection.Error_msg, GenericPopup.EPopupButtons.Ok, result => {
							if (ApplicationManager.useDebugLog) { Debug.Log(Time.frameCount + GetGameID() + " GameManager::ProcessErrorDuringMatch error popup clicked"); }
							if (Game != null) {
								MonoSingleton<AmplitudeManager>.Instance.MatchStop(AmplitudeEndGameReason.quit);
							}
							ResumeOnlineGame(MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails.game_id);
							m_ErrorReloadPopupDisplayed = false;
						});
					} else {
						GenericPopup.Show("CARC_ERROR_MAIN_MENU_POPUP_NO_CONNECTION", ELocalizationSection.Error_msg, GenericPopup.EPopupButtons.Ok, result => {
							if (ApplicationManager.useDebugLog) { Debug.Log(Time.frameCount + GetGameID() + " GameManager::ProcessErrorDuringMatch error popup clicked"); }
							if (Game != null) {
								MonoSingleton<AmplitudeManager>.Instance.MatchStop(AmplitudeEndGameReason.quit);
							}
							MonoSingleton<NordadexManager>.Instance.DowManager.QuitLobbyOrGame();
							QuitGame(EScreen.MainMenuScreen);
							m_ErrorReloadPopupDisplayed = false;
						});
					}
				}
			} else {
				if (Game != null) {
					MonoSingleton<AmplitudeManager>.Instance.MatchStop(AmplitudeEndGameReason.quit);
				}
				// The local state is saved before the popup, so progress is kept even if the
				// player never confirms.
				SaveLocalGame();
				GenericPopup.Show("CARC_ERROR_DISCONNECT_RETURN_TO_MAIN", ELocalizationSection.Error_msg, GenericPopup.EPopupButtons.Ok, result => {
					if (GameInfo.IsTutorial()) {
						TutorialManager.Instance.Quit();
					}
					MonoSingleton<NordadexManager>.Instance.DowManager.QuitLobbyOrGame();
					QuitGame(EScreen.MainMenuScreen);
				});
			}
		} else {
			ScreenManager.Instance.RemoveAllScreen(new List<EScreen>() { EScreen.NotificationScreen });
			ScreenManager.Instance.AttachScreen(EScreen.MainMenuScreen);
			ScreenManager.Instance.AttachScreen(EScreen.AuthenticationConnectedPopup, EScreen.None, false);
		}
	}


	/// <summary>
	/// Clocks only run for online games, and only while the connection and the logged-in player are
	/// both present, so play time is not counted while disconnected.
	/// </summary>
	private void Update() {
		if (GameInfo != null && GameInfo.IsOnline) {
			if (MonoSingleton<ConnectionManager>.Instance.Connected && MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.ConnectedPlayer != null) {
				m_CarcaTimer.Update();
				GameInfo.DecreaseClock();
			}
		}
	}

	/// <summary>
	/// Public entry point that refuses to start while another load is running.
	/// </summary>
	public void LoadGame() {
		if (IsLoadingGame) {
			if (ApplicationManager.useDebugLog) {Debug.LogWarning("GameManager::LoadGame already loading game");}
			return;
		}
		Internal_LoadGame();
	}

	/// <summary>
	/// Leaves the main lobby, shows the loading screen, switches to the game scene, removes the
	/// loading and notification screens, unpauses and clears the loading flag.
	/// </summary>
	private void Internal_LoadGame() {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + GetGameID() + " GameManager::LoadGame ");}
		IsLoadingGame = true;
		// Quit DowManager
		MonoSingleton<NordadexManager>.Instance.DowManager.ExitMainLobby(false);
		// Open loading screen
		BaseScreen loadingScreen = ScreenManager.Instance.GetScreen(EScreen.LoadingScreen);
		if (loadingScreen == null) {
			loadingScreen = ScreenManager.Instance.AttachScreen(EScreen.LoadingScreen) as LoadingScreen;
		}
		MonoSingleton<GameSceneManager>.Instance.ChangeSceneWithoutTransition(EScene.GameScene);
		ScreenManager.Instance.RemoveAllScreen(new List<EScreen>() { EScreen.LoadingScreen, EScreen.NotificationScreen });
		UnPauseGame();
		IsLoadingGame = false;
	}


	/// <summary>
	/// Public entry point that refuses to start while another load is running.
	/// </summary>
	public void LoadTuto() {
		if (IsLoadingGame) {
			if (ApplicationManager.useDebugLog) {Debug.LogWarning("GameManager::LoadTuto already loading game");}
			return;
		}
		Internal_LoadTuto();
	}

	/// <summary>
	/// Same steps as Internal_LoadGame, but it switches to the tutorial scene.
	/// </summary>
	private void Internal_LoadTuto() {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + GetGameID() + " GameManager::Internal_LoadTuto ");}
		IsLoadingGame = true;
		// Quit DowManager
		MonoSingleton<NordadexManager>.Instance.DowManager.ExitMainLobby(false);
		// Open loading screen
		BaseScreen loadingScreen = ScreenManager.Instance.GetScreen(EScreen.LoadingScreen);
		if (loadingScreen == null) {
			loadingScreen = ScreenManager.Instance.AttachScreen(EScreen.LoadingScreen) as LoadingScreen;
		}
		MonoSingleton<GameSceneManager>.Instance.ChangeSceneWithoutTransition(EScene.TutoScene);
		ScreenManager.Instance.RemoveAllScreen(new List<EScreen>() { EScreen.LoadingScreen, EScreen.NotificationScreen });

		UnPauseGame();
		IsLoadingGame = false;
	}

	/// <summary>
	/// Setting the default value clears the stored save description, including its storage file.
	/// </summary>
	public void ResetLocalGameInfo() {
		CurrentLocalGameInfo = default(SaveGameDataManager.SaveGameStruct);
	}

	/// <summary>
	/// Invitations are only shown after the online version check replies, so an outdated client can
	/// decline at once.
	/// </summary>
	void OnReceiveGameInvite(com.zenmerix.IGameDetails aGameDetails, com.zenmerix.Player aInvitedBy) {
		if (ApplicationManager.useDebugLog) {Debug.Log("GameManager::OnReceiveGameInvite by:" + aInvitedBy.name);}

		OnlineVersionChecker.HasLatestVersion(
			(success, result) => ValidateInvitation(success, result, aGameDetails, aInvitedBy)
		);
	}

	/// <summary>
	/// When the version check succeeds and reports an older client, the invitation is declined and
	/// an update popup is shown. If the check itself fails, the invitation is still handled as
	/// usual.
	/// </summary>
	void ValidateInvitation(bool versionCheckSuccessful, bool hasLatestVersion, com.zenmerix.IGameDetails aGameDetails, com.zenmerix.Player aInvitedBy) {
		if (ApplicationManager.useDebugLog) {Debug.Log("GameManager::ValidateInvitation by:" + aInvitedBy.name);}

		if (versionCheckSuccessful && !hasLatestVersion) {
			if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogDeep) {Debug.Log("GameManager::ValidateInvitation versionCheckSuccessful:" + versionCheckSuccessful + " hasLatestVersion:" + hasLatestVersion);}
			ShowNeedToUpdatePopup();
			MonoSingleton<NordadexManager>.Instance.DowManager.DeclineGameInvite(aGameDetails.game_id);
		} else {
			if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogDeep) {Debug.Log("GameManager::ValidateInvitation display Invite");}
			// An invite popup that is already open for the same game id prevents a duplicate one.
			bool alreadyDisplayInvite = false;
			if (ScreenManager.Instance.ScreenExist(EScreen.InvitePopup)) {
				List<BaseScreen> listScreen = ScreenManager.Instance.GetScreens(EScreen.InvitePopup);
				if (listScreen.Count > 0) {
					for (int i = 0; i < listScreen.Count; i++) {
						if (listScreen[i].GetComponent<InvitationPopup>().GameId == aGameDetails.game_id) {
							if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogDeep) {Debug.Log("GameManager::ValidateInvitation display Invite for:" + aGameDetails.game_id + " already displayed");}
							alreadyDisplayInvite = true;
							break;
						}
					}
				}
			}

			// While waiting for its own private game to start, the player declines any new
			// invitation.
			if (MonoSingleton<NordadexManager>.Instance.DowManager.IsWaitingForStartPrivateGame) {
				MonoSingleton<NordadexManager>.Instance.DowManager.DeclineGameInvite(aGameDetails.game_id);
			} else if (!alreadyDisplayInvite) {
				InvitationPopup popupInvitation = ScreenManager.Instance.AttachScreen(EScreen.InvitePopup) as InvitationPopup;
				popupInvitation.SetGameDetails(aGameDetails.configuration, aInvitedBy.name, aGameDetails.game_id, aGameDetails.players.Count);
			}
		}
	}

	/// <summary>
	/// Closes every open invite popup, one by one.
	/// </summary>
	public void CancelAllPendingInvitePopup() {
		List<BaseScreen> listScreen = ScreenManager.Instance.GetScreens(EScreen.InvitePopup);
		for (int i = 0; i < listScreen.Count; ++i) {
			listScreen[i].Close();
		}
	}

	/// <summary>
	/// Linear search that returns the first entry whose m_Expansion matches. When nothing matches,
	/// it returns null, so callers must check.
	/// </summary>
	public ExpansionData GetExpansionData(EGameVersion aExpansion) {
		for (int i = 0; i < m_ExpansionData.Length; i++) {
			ExpansionData expansion = m_ExpansionData[i];
			if (expansion.m_Expansion == aExpansion) {
				return expansion;
			}
		}

		return null;
	}

	/// <summary>
	/// Game pools are filled when a match instance registers here. QuitGameCoroutine clears them
	/// again.
	/// </summary>
	public void SetGameInstance(GameInstance aGameInstance) {
		Game = aGameInstance;
		PoolCreatorGame.InitPool();
	}

	private void OnCantReconnectToServerEvent() {
		if (Debug.isDebugBuild || MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLog) {Debug.Log("GameManager::OnCantReconnectToServerEvent");}
		// Only a started online match is closed. It also clears the stored game details, so a
		// reload cannot reuse that game.
		if (GameInfo.IsOnline && MonoSingleton<NordadexManager>.Instance.DowManager.IsGameStarted) {
			QuitGame();
			if (MonoSingleton<NordadexManager>.Instance.GameInfo.IsOnline) {
				MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails = null;
			}
			GenericPopup.Show("CARC_ERROR_MAIN_MENU_POPUP_NO_CONNECTION", ELocalizationSection.Error_msg, GenericPopup.EPopupButtons.Ok, null);
		}
	}

	/// <summary>
	/// Other systems learn of the pause through the OnGamePaused event, which carries the new
	/// state.
	/// </summary>
	public void PauseGame() {
		if (Debug.isDebugBuild || MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLog) {Debug.Log("GameManager::PauseGame");}
		m_GamePaused = true;
		MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnGamePaused, true);
	}

	public void UnPauseGame() {
		if (Debug.isDebugBuild || MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLog) {Debug.Log("GameManager::UnPauseGame");}
		m_GamePaused = false;
		MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnGamePaused, false);
	}

	/// <summary>
	/// Records the purchase and saves the store data before any popup. When a popup is shown, the
	/// OnBuyNewContentSucess event is sent only after the player closes it; otherwise it is sent at
	/// once.
	/// </summary>
	public void BuyNewContentSucess(EGameVersion aNewContent, bool aDisplayContent) {
		if (ApplicationManager.useDebugLog) {Debug.Log("<color=grey>GameManager::BuyNewContentSucess: " + aNewContent + "Display unlock: " + aDisplayContent + "</color>");}
		IAPStoreData dataIAPStore = MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore;
		dataIAPStore.BuyItem(aNewContent);
		MonoSingleton<IglooSaveGameManager>.Instance.SaveIAPStore();
		if (aDisplayContent) {
			MonoSingleton<AmplitudeManager>.Instance.ShopItemPurchaseConfirmedFirstParty = true;
			string contentName = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItem(aNewContent).TitleKey;
			string localizeTitleName = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, contentName);
			// The localized item title is formatted into the purchase message, which must
			// therefore contain a {0} placeholder.
			string infoMessage = string.Format(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_SHOP_POPUP_EXPANSION_PURCHASED_MESSAGE"), localizeTitleName);
			GenericPopup.Show(infoMessage, ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.Ok, result => {
				if (ApplicationManager.useDebugLog) {Debug.Log("ShopScreen::OnBuyNewContentSucess hide sucess popup");}
				MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnBuyNewContentSucess, aNewContent);
			});
		} else {
			MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnBuyNewContentSucess, aNewContent);
		}
	}

	/// <summary>
	/// When a popup is shown, the failure event is sent only after the player closes it; otherwise
	/// it is sent at once.
	/// </summary>
	public void BuyNewContentFail(EGameVersion aNewContent, bool aDisplayContent) {
		if (ApplicationManager.useDebugLog ) {Debug.Log("ShopScreen::OnBuyNewContentFail");}
		if (aDisplayContent) {
			MonoSingleton<AmplitudeManager>.Instance.ShopItemPurchaseConfirmedFirstParty = false;
			string contentName = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItem(aNewContent).TitleKey;
			string localizedMsg = LocalizationUtil.LocalizeString(ELocalizationSection.Error_msg, "CARC_ERROR_MAIN_MENU_POPUP_CANNOT_DOWNLOAD_DLC");
			// The error text is appended directly after the localized item title.
			string finalMessage = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, contentName) + localizedMsg;
			GenericPopup.Show(finalMessage, ELocalizationSection.Error_msg, GenericPopup.EPopupButtons.Ok, result => {
				if (ApplicationManager.useDebugLog) {Debug.Log("ShopScreen::OnBuyNewContentFail hide error popup");}
				MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnBuyNewContentFail, aNewContent);
			});
		} else {
			MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnBuyNewContentFail, aNewContent);
		}
	}

	public void ShowNeedToUpdatePopup() {
		GenericPopup.Show(ELocalizationSections.UI_HUD.CARC_UI_ONLINE_UPDATE_VERSION.ToString(),
		ELocalizationSection.UI_HUD,
		GenericPopup.EPopupButtons.Ok,
		result => {
		});
	}

	/// <summary>
	/// Builds a log tag from the current state. An online game gives " GameID:12345 ", a local one
	/// gives " GameID:Local ", and each missing object is named in place of the id.
	/// </summary>
	public string GetGameID() {
		string gameInfo = " GameID:";
		if (MonoSingleton<GameManager>.Instance != null) {
			if (MonoSingleton<GameManager>.Instance.GameInfo != null) {
				if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline) {
					if (MonoSingleton<NordadexManager>.Instance.DowManager.Persistence != null) {
						if (MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails != null) {
							gameInfo += MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails.game_id;
						} else {
							gameInfo += "CurrentGameDetails == null";
						}
					} else {
						gameInfo += "Persistence == null";
					}
				} else {
					gameInfo += "Local";
				}
			} else {
				gameInfo += "GameInfo == null";
			}
		} else {
			gameInfo += "GameManager == null";
		}
		return gameInfo + " ";
	}

	/// <summary>
	/// Aborts only while a server data request is pending, and ignores every other state.
	/// </summary>
	void OnDisconnectedFromServerEvent() {
		if (IsLoadingOnlineGame) {
			AbortResumeOnline();
		}
	}

	void OnReconnectedToServerError() {
		if (IsLoadingOnlineGame) {
			AbortResumeOnline();
		}
	}

	/// <summary>
	/// Only GameServer_ConnectionFailed counts as a failed reconnect. Every other error code is
	/// ignored here.
	/// </summary>
	void OnReconnectedToServerNordadexError(EErrorNordadex aError) {
		if (aError == EErrorNordadex.GameServer_ConnectionFailed) {
			OnReconnectedToServerError();
		}
	}
}
