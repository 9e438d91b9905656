/*
 * Drives the main menu screen. Start resets the session, re-joins the main lobby if logged in, and
 * shows either the FTUE popup or, on app boot, the rate prompt. It then waits for the user to
 * connect before loading the avatar and listening for the game list. Each game-list event
 * refreshes the resume counter, the online-player subtext, the "your turn" notification and
 * auto-forfeits of timed-out games. Button handlers report the move to AmplitudeManager and swap
 * to the target screen. Paths that stay on this screen call UnlockInputs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using com.zenmerix.async;
using allalor.screenmanager;

public class MainMenuScreen : BaseScreen
{
#region Public variables

	/// <summary>
	/// Hidden in Start and not shown again anywhere in this class.
	/// </summary>
	public Button m_QuitBtn;
	public Button m_ResumeBtn;
	public GameObject m_Notification;
	public AutoLocalizationTMP m_ResumeGameCount;
	public AutoLocalizationTMP m_PlayerConnectedCount;
	/// <summary>
	/// Static flag set only by OnShopClick, just before the shop screen opens; nothing here clears
	/// it.
	/// </summary>
	public static bool m_OpenShopFromMainMenu = false;

#endregion // Public variables

#region Private variables

	/// <summary>
	/// Starts at -1, which no game count can equal, so the first UpdateNumbersOfGame always writes
	/// the label.
	/// </summary>
	int m_LastFrameGameCount = -1;
	/// <summary>
	/// Static, so it is shared by every caller of SetPlayerOnlineCount, whichever label each one
	/// passes. Start puts it back to -1 so this screen's first refresh is not skipped.
	/// </summary>
	static int m_LastFrameOnlinePlayerCount = -1;

	/// <summary>
	/// Static, so the automatic jump to the resume screen happens at most once per process, not
	/// once per menu visit.
	/// </summary>
	static bool m_IsFirstDisplay = true;

	[SerializeField]
	private PlayerAvatar m_PlayerAvatar = null;

#endregion // Private variables

#region Main methods 

	void Start()
	{
		if(ApplicationManager.useDebugLog) Debug.Log("MainMenuScreen :: Start");
		
		// Without this reset, an unchanged player count left by an earlier menu instance or
		// another caller would leave this label unwritten.
		m_LastFrameOnlinePlayerCount = -1;
			
		if (InputManager.Instance != null)
		{
			InputManager.Instance.BlockMultitouch();
		}

		ConnectionManager.Instance.Resume();

		m_QuitBtn.gameObject.SetActive(false);

		if (m_PlayerAvatar == null)
		{
			CarcaLogger.LogError("MainMenuScreen::Start PlayerAvatarImage not init in inspector");
		}
		
		// GameInfo is reset on every return to the menu, so no setting from the previous game
		// carries over.
		GameManager.Instance.GameInfo.Reset(); 

		if (NordadexManager.Instance.DowManager.IsLoggedIn)
		{
			NordadexManager.Instance.DowManager.UpdateFriends_Ignores();
			NordadexManager.Instance.DowManager.JoinMainLobby();
		}
		SoundManager.Instance.PlayMenuMusic();
		// The resume button starts disabled with a zero count. UpdateNumbersOfGame enables it once
		// saves are counted.
		m_ResumeBtn.interactable = false;
		m_ResumeGameCount.SetNewKey(string.Empty, new object[] {0}, ELocalizationSections.ESections.UI_HUD);

		// The FTUE popup and the rate prompt never show in the same Start. The rate prompt is also
		// limited to app boot.
		if (!IglooSaveGameManager.Instance.DataSettings.m_FTUE && ApplicationManager.Instance.Configuration.UseFTUEPopup)
		{
			ShowFTUEPopup();
		}
		else
		{
			if (ApplicationManager.Instance.IsAppBoot)
			{
				ValidateRateMyApp();
			}
		}

		if (ApplicationManager.Instance.IsAppBoot)
		{
			// Runs only on app boot. The result goes to OnVersionValidationChecked, which stays
			// silent when the check itself fails.
			GameManager.Instance.OnlineVersionChecker.HasLatestVersion(OnVersionValidationChecked);
		}

		// Counts local saves only here, because online games are not listed yet. OnReceiveGameList
		// adds them later.
		UpdateNumbersOfGame(false);

		// Each forced expansion not yet bought is made purchasable and visible, then granted
		// through BuyNewContentSucess with true. Ids already bought are skipped, so repeat visits
		// do nothing for them.
		if (CarcaStoreDataManager.Instance.UseForceExpansionUnlock)
		{
			for(int i = 0; i< CarcaStoreDataManager.Instance.ForceExpansionUnlock.Count;++i)
			{
				if(!IglooSaveGameManager.Instance.DataIAPStore.IsBuy(CarcaStoreDataManager.Instance.ForceExpansionUnlock[i]))
				{
					CarcaStoreDataManager.Instance.GetStoreItem(CarcaStoreDataManager.Instance.ForceExpansionUnlock[i]).CanBePurchased = true;
					CarcaStoreDataManager.Instance.GetStoreItem(CarcaStoreDataManager.Instance.ForceExpansionUnlock[i]).VisibleOnStore = true;
					GameManager.Instance.BuyNewContentSucess(CarcaStoreDataManager.Instance.ForceExpansionUnlock[i], true);
				}

			}
		}


		// Both coroutines are bound to this screen and stop when it is destroyed.
		StartCoroutine(WaitPlayerIsConnected());
		StartCoroutine(Wait_CleanScreen());
	}

	protected override void CleanScreen()
	{
		base.CleanScreen();
		// Show background
		if (!ScreenManager.Instance.ScreenExist(EScreen.BackGround))
		{
			ScreenManager.Instance.AttachScreen(EScreen.BackGround, EScreen.None, null, true);
		}
		// Remove all lobby screen from wait that are open
		ScreenManager.Instance.RemoveAllScreen(new List<EScreen>() { EScreen.BackGround, EScreen.GenericPopup, EScreen.MainMenuScreen, EScreen.LoadingScreen, EScreen.ConnectingPopup});
		
	}

	/// <summary>
	/// Only a successful check that reports an older version raises the update popup. A failed
	/// check (success false) is ignored.
	/// </summary>
	void OnVersionValidationChecked(bool success, bool hasLastVersion)
	{
		if (success && !hasLastVersion)
		{
			GameManager.Instance.ShowNeedToUpdatePopup();
		}
	}

	/// <summary>
	/// Registered in UserConnected. All four refreshes read the lists NordadexManager holds at the
	/// moment the event fires.
	/// </summary>
	void OnReceiveGameList()
	{
   		if(ApplicationManager.useDebugLog) Debug.Log(Time.frameCount + GameManager.Instance.GetGameID() + " BUG_MAIN_MENU MainMenuScreen::OnReceiveGameList");
		
		UpdateNumbersOfGame();
		SetPlayerOnlineCount(m_PlayerConnectedCount);
		CheckOnlineGameStatus();
		CheckOnlineGameforfeitTimeOut();
	}

    override protected void OnDestroy()
    {
		if(ApplicationManager.useDebugLog) Debug.Log(Time.frameCount + GameManager.Instance.GetGameID() + " BUG_MAIN_MENU MainMenuScreen::Destroy");
   		// The event manager may already be gone during application teardown, so the listeners are
   		// removed only when it still exists.
   		if (GenericEventManager.Instance != null)
		{
			GenericEventManager.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveGameList);
			GenericEventManager.Instance.RemoveListener(EGlobalEvent.OnUserIsConnected, OnUserConnected);
		}
		base.OnDestroy();
    }


        /// <summary>
        /// Polls once per frame for up to 500 frames. If the user is already connected, it runs
        /// UserConnected once and stops polling. The OnUserIsConnected listener is added afterwards
        /// in both cases, so every later connection event runs UserConnected again.
        /// </summary>
        IEnumerator WaitPlayerIsConnected()
        {
            int wait = 500;
			for (int i = 0; i < wait; i++)
			{
				if(NordadexManager.Instance.UserConnected)
				{
					yield return UserConnected();
					break;
				}
				else
				{
					yield return null;
				}
			}
		
            GenericEventManager.Instance.AddListener(EGlobalEvent.OnUserIsConnected, OnUserConnected);
        }

        /// <summary>
        /// The frames waited before and after InitMyAvatar put the avatar setup and the event
        /// registration on separate later frames. The game list is force-refreshed only if the user
        /// is still connected once those frames have passed.
        /// </summary>
        IEnumerator UserConnected()
        {
            yield return null;
            yield return null;

            m_PlayerAvatar.InitMyAvatar(true);
		
            yield return null;
            yield return null;
	   		if(ApplicationManager.useDebugLog) Debug.Log(Time.frameCount + GameManager.Instance.GetGameID() + " BUG_MAIN_MENU MainMenuScreen::Start Register to event");
			
			GenericEventManager.Instance.AddListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveGameList);
			if (NordadexManager.Instance.UserConnected)
			{
				NordadexManager.Instance.ForceRefreshResumeGameList();

				SetPlayerOnlineCount(m_PlayerConnectedCount);
			}
        }
        
        void OnUserConnected()
        {
        	StartCoroutine(UserConnected());
        }

		/// <summary>
		/// Finds the first ongoing game whose active_player is the id of the entry matching my
		/// w_w_w_id, then stops both loops. The notification shows only when such a game exists.
		/// The first time this happens in a process, it also opens the resume screen.
		/// </summary>
		void CheckOnlineGameStatus()
		{
			List<StatusReport> games = NordadexManager.Instance.GetOnlineGameOnGoing;
			bool playerIsPlaying = false;

			for(int i = 0; i < games.Count; ++i)
			{
				for(int j = 0; j < games[i].players.Count; ++j)
				{
					if(games[i].players[j].w_w_w_id == NordadexManager.Instance.GetMyPlayer().w_w_w_id && games[i].active_player == games[i].players[j].id) // C'est à mon tour de jouer
					{
						playerIsPlaying = true;
						if (m_IsFirstDisplay)
						{
							m_IsFirstDisplay = false;
							OnResumeClick();
						}
						break;
					}
				}
				if(playerIsPlaying)
					break;
			}
			m_Notification.SetActive(playerIsPlaying);
		}

		/// <summary>
		/// Calls Forfeit once for each game in the timed-out list. An empty list does nothing.
		/// </summary>
		void CheckOnlineGameforfeitTimeOut()
		{
			List<StatusReport> games = NordadexManager.Instance.GetOnlineGameForfeitTimeOut;
			if (games.Count>0)
			{
				for(int i =0;i< games.Count;++i)
				{
					if(ApplicationManager.useDebugLog) Debug.Log("MainMenuScreen::CheckOnlineGameforfeitTimeOut Forfeit:"+games[i].game_id);
					NordadexManager.Instance.DowManager.Forfeit(games[i].game_id);
				}
			}
		}
 	
	/// <summary>
	/// After the base handling, closes the login and register popups if open, since both depend on
	/// the lost connection.
	/// </summary>
	public override void LostConnection()
	{
		base.LostConnection();

		if (ScreenManager.Instance.ScreenExist(EScreen.LoginPopup))
		{
			ScreenManager.Instance.RemoveScreen(EScreen.LoginPopup);
		}

		if (ScreenManager.Instance.ScreenExist(EScreen.RegisterPopup))
		{
			ScreenManager.Instance.RemoveScreen(EScreen.RegisterPopup);	
		}

	}
#endregion // Main methods

#region Buttons 

	public void OnResumeClick()
	{
		// Every path in this class that stays on the screen after an OnSecureClick action calls
		// UnlockInputs. This one always leaves the screen.
		OnSecureClick(() =>
		{
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu,EScreen.MainMenuScreen,EScreen.ResumeGameScreen,AmplitudeNavAction.resume,AmplitudeOtherAction.not_applicable);
			ShowScreenAndCloseCurrent(EScreen.ResumeGameScreen);
		});
	}

	public void OnLocalClick()
	{
		OnSecureClick(() =>
		{
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu,EScreen.MainMenuScreen,EScreen.LocalMenuScreen,AmplitudeNavAction.local,AmplitudeOtherAction.not_applicable);
		ShowScreenAndCloseCurrent(EScreen.LocalMenuScreen);
		});
	}

	public void OnOnlineClick()
	{
		OnSecureClick(() =>
		{
			// The online and chat buttons re-check the version on each press. A failed check lets
			// the player through, and only a confirmed older version blocks entry.
			GameManager.Instance.OnlineVersionChecker.HasLatestVersion(OnOnlineClickVersionCheck);
		});
	}
        
	void OnOnlineClickVersionCheck(bool aSuccess, bool aHasLatestVersion)
	{
		if (aSuccess && !aHasLatestVersion)
		{
			GameManager.Instance.ShowNeedToUpdatePopup();
			UnlockInputs();
		}
		else
		{
			// Login success leaves the screen. Failure or cancel unlocks inputs so the menu can be
			// used again.
			LoginPopup.ShowLoginPopup((bool success) =>
			{
				if (success)
				{
					MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu,EScreen.MainMenuScreen,EScreen.OnlineMenu,AmplitudeNavAction.online,AmplitudeOtherAction.not_applicable);
					ShowScreenAndCloseCurrent(EScreen.OnlineMenu);
				}
				else
				{
					UnlockInputs();
					if(ApplicationManager.useDebugLog) Debug.Log("Login failed or canceled");
				}
			});
		}
	}

	public void OnQuitClick()
	{
		// Not wrapped in OnSecureClick, so it never locks inputs and has nothing to unlock.
		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu,EScreen.MainMenuScreen,AmplitudeScreen.QuitConfirmationPopup,AmplitudeNavAction.back,AmplitudeOtherAction.not_applicable);
		GenericPopup.Show(ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_POPUP_QUIT_MESSAGE.ToString(), ELocalizationSection.UI_HUD,
		                  ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_POPUP_QUIT_TITLE.ToString(), ELocalizationSection.UI_HUD,
		                  GenericPopup.EPopupButtons.YesNo, (GenericPopup.EPopupResult result) =>
		                  {
							if(result == GenericPopup.EPopupResult.Ok)
							{
								MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu,AmplitudeScreen.QuitConfirmationPopup,AmplitudeScreen.not_applicable,AmplitudeNavAction.yes,AmplitudeOtherAction.not_applicable);
                                // Ok disposes NordadexManager before Application.Quit. Any other
                                // answer only logs the return to the menu.
                                NordadexManager.Instance.Dispose();
                                Application.Quit();
							}
							else
							{
								MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu,AmplitudeScreen.QuitConfirmationPopup,EScreen.MainMenuScreen,AmplitudeNavAction.no,AmplitudeOtherAction.not_applicable);
							}	
		                  });
	}

	public void OnChatClick()
	{
		OnSecureClick(() =>
		{
			GameManager.Instance.OnlineVersionChecker.HasLatestVersion(OnChatClickVersionCheck);
		});
	}

	void OnChatClickVersionCheck(bool aSuccess, bool aHasLatestVersion)
	{
		if (aSuccess && !aHasLatestVersion)
		{
			GameManager.Instance.ShowNeedToUpdatePopup();
			UnlockInputs();
		}
		else
		{
			LoginPopup.ShowLoginPopup((bool success) =>
			{
				if (success)
				{
					MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu,EScreen.MainMenuScreen,EScreen.ChatMenu,AmplitudeNavAction.chat,AmplitudeOtherAction.not_applicable);
					// The chat menu reuses the matchmaking lobby screen type, switched into chat
					// mode by SetIsChat. This screen is removed only after that.
					MatchmakingLobbyScreen screen = ScreenManager.Instance.AttachScreen(EScreen.ChatMenu, EScreen.MainMenuScreen) as MatchmakingLobbyScreen;
					screen.SetIsChat();
					ScreenManager.Instance.RemoveScreen(this);
				}
				else
				{
					UnlockInputs();
					Debug.LogError("Login failed or canceled");
				}
			});
		}
	}

	public void OnOptionClick()
	{
		OnSecureClick(() =>
		{
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu,EScreen.MainMenuScreen,EScreen.OptionMenu,AmplitudeNavAction.options,AmplitudeOtherAction.not_applicable);
			ShowScreenAndCloseCurrent(EScreen.OptionMenu);
		});
	}

	public void OnProfileClick()
	{
		OnSecureClick(() =>
		{
			LoginPopup.ShowLoginPopup((bool success) =>
			{
				if (success)
				{
					MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu,EScreen.MainMenuScreen,EScreen.StatisticPanel,AmplitudeNavAction.profile,AmplitudeOtherAction.not_applicable);
					ShowScreenAndCloseCurrent(EScreen.StatisticPanel);
				}
				else
				{
					UnlockInputs();
					Debug.LogWarning("Login failed or canceled");
				}
			});
		});
	}

	/// <summary>
	/// Not secured, and this screen is not removed: the DOWScreen is attached alongside the menu.
	/// </summary>
	public void OnDOWClick()
	{
		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu,EScreen.MainMenuScreen,EScreen.DOWScreen,AmplitudeNavAction.more_games,AmplitudeOtherAction.not_applicable);
		ScreenManager.Instance.AttachScreen(EScreen.DOWScreen, EScreen.None);
	}

	public void OnShopClick()
	{
		OnSecureClick(() =>
		{
			// With no connection, a popup explains the problem and inputs are unlocked only when
			// it is closed.
			if(!ConnectionManager.Instance.Connected)
			{
				GenericPopup.Show("CARC_ERROR_MAIN_MENU_POPUP_NO_CONNECTION", ELocalizationSection.Error_msg, GenericPopup.EPopupButtons.Ok, (GenericPopup.EPopupResult resultCallback) =>
				{
					UnlockInputs();			
				});	
			}	
			else
			{
				MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu,EScreen.MainMenuScreen,EScreen.ShopScreen,AmplitudeNavAction.shop,AmplitudeOtherAction.not_applicable);
				MonoSingleton<AmplitudeManager>.Instance.ShopStart(AmplitudeShopEntryPoint.shop_button, EGameVersion.Last);
				m_OpenShopFromMainMenu = true;	
				ShowScreenAndCloseCurrent(EScreen.ShopScreen);	
			}
		});
	}

#endregion // Buttons

#region Game count 

	/// <summary>
	/// Number of local saves, plus the ongoing online games by default. Start passes false because
	/// the online list has not loaded yet.
	/// </summary>
	int GetGameCount(bool aIncludeOnlineGames = true)
	{
		int count = IglooSaveGameManager.Instance.LocalSaveGameCount;
		if (aIncludeOnlineGames)
		{
			count += NordadexManager.Instance.GetOnlineGameOnGoing.Count;
		}
		return count;
	}

    /// <summary>
    /// Static so other screens can fill their own label. If the amount equals the last one written
    /// by any caller, it returns at once. Example: not connected gives the plain subtext, 0 or 1
    /// player gives the singular key, and 5 players gives SUBTEXT2 with 5. aTextOnly passes an
    /// empty string instead of the number.
    /// </summary>
    public static void SetPlayerOnlineCount(AutoLocalizationTMP aATMP, bool aTextOnly=false)
	{
		if (aATMP == null)
		{
			Debug.LogError("MainMenuScreen -> SetPlayerOnlineCount -> aATMP is NULL!!!!");
			return;
		}

		int amount = NordadexManager.Instance.AmountOnlinePlayers;

		if (m_LastFrameOnlinePlayerCount == amount)
		{
			return;
		}
		m_LastFrameOnlinePlayerCount = amount;

		string localKey = string.Empty;
		if (!NordadexManager.Instance.UserConnected)
		{
			localKey = ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_ONLINE_BUTTON_SUBTEXT.ToString();
		}
		else if (amount < 2)
		{
			localKey = ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_ONLINE_BUTTON_SUBTEXT_SINGULAR.ToString();
		}
		else
		{
            localKey = ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_ONLINE_BUTTON_SUBTEXT2.ToString();
		}

		aATMP.SetNewKey(localKey, new object[] { ((aTextOnly==false) ? (object)amount : (object)""), }, ELocalizationSections.ESections.UI_HUD);
	}

	/// <summary>
	/// Skips the work when the count has not changed. Example: 0 gives an empty key and a disabled
	/// button, 1 gives the singular key, and 3 gives the plural key with 3.
	/// </summary>
	void UpdateNumbersOfGame(bool aIncludeOnlineGames = true)
	{
		int count = GetGameCount(aIncludeOnlineGames);

		if (m_LastFrameGameCount == count)
		{
			return;
		}
		m_LastFrameGameCount = count;

		string localKey = string.Empty;
		m_ResumeBtn.interactable = count > 0;
		if (count == 1)
		{
			localKey = ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_RESUME_BUTTON_SUBTEXT_SINGULAR.ToString();

		}
		else if (count > 1)
		{
			localKey = ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_RESUME_BUTTON_SUBTEXT.ToString();
		}


		m_ResumeGameCount.SetNewKey(localKey, new object[] { count }, ELocalizationSections.ESections.UI_HUD);
	}

	#endregion //Game count

	#region Rate my app
	/// <summary>
	/// Only logs the saved rate-prompt fields and their configured thresholds, tagged with aFrom.
	/// </summary>
	public void DisplayRateMyAppCondition(string aFrom)
	{
		if(ApplicationManager.useDebugLog) Debug.Log("JORDAN "+aFrom+" m_ShouldRatePopupBeShown " + IglooSaveGameManager.Instance.DataProfile.m_ShouldRatePopupBeShown + " m_ShouldRatePopupBeShownLater " + IglooSaveGameManager.Instance.DataProfile.m_ShouldRatePopupBeShownLater + " m_IsLastGameWon " + IglooSaveGameManager.Instance.DataProfile.m_IsLastGameWon + " m_GamePlayed " + IglooSaveGameManager.Instance.DataProfile.m_GamePlayed + " m_NbGamesPlayedLastTimeRatePopupShown " + IglooSaveGameManager.Instance.DataProfile.m_NbGamesPlayedLastTimeRatePopupShown + " NumberOfGamesBeforeRatePopup " + ApplicationManager.Instance.Configuration.RateMyAppConfig.NumberOfGamesBeforeRatePopup + " m_LastTimeRatePopupDisplayed " + IglooSaveGameManager.Instance.DataProfile.m_LastTimeRatePopupDisplayed + " NumberOfDaysBeforeRatePopup " + ApplicationManager.Instance.Configuration.RateMyAppConfig.NumberOfDaysBeforeRatePopup);
	}
	
	/// <summary>
	/// In the "later" state, &amp;&amp; binds tighter than ||, so the prompt shows when (last game
	/// won and games since last prompt ≥ NumberOfGamesBeforeRatePopup) or days since last prompt ≥
	/// NumberOfDaysBeforeRatePopup. Example: threshold 5, 12 games played, prompt last at 6, and a
	/// win gives 6 ≥ 5, so it shows. Otherwise it shows only after a won game.
	/// </summary>
	void ValidateRateMyApp()
	{
		DisplayRateMyAppCondition("MainMenuScreen::ValidateRateMyApp");
		
		if (IglooSaveGameManager.Instance.DataProfile.m_ShouldRatePopupBeShown)
		{
			if (IglooSaveGameManager.Instance.DataProfile.m_ShouldRatePopupBeShownLater)
			{
				// m_LastTimeRatePopupDisplayed is stored with DateTime.ToBinary, so it is rebuilt
				// here with FromBinary before subtracting.
				if (IglooSaveGameManager.Instance.DataProfile.m_IsLastGameWon && (IglooSaveGameManager.Instance.DataProfile.m_GamePlayed - IglooSaveGameManager.Instance.DataProfile.m_NbGamesPlayedLastTimeRatePopupShown) >= ApplicationManager.Instance.Configuration.RateMyAppConfig.NumberOfGamesBeforeRatePopup ||
				    (System.DateTime.Now - System.DateTime.FromBinary(IglooSaveGameManager.Instance.DataProfile.m_LastTimeRatePopupDisplayed)).Days >= ApplicationManager.Instance.Configuration.RateMyAppConfig.NumberOfDaysBeforeRatePopup)
				{
					DisplayRateMyAppPopup();
				}
			}
			else
			{
				if (IglooSaveGameManager.Instance.DataProfile.m_IsLastGameWon)
				{
					DisplayRateMyAppPopup();
				}
			}
		}
	}
	
	void DisplayRateMyAppPopup()
	{
		if(ApplicationManager.useDebugLog) Debug.Log("JORDAN MainMenuScreen::DisplayRateMyAppPopup");

		MobileNativeRateUs vMNPopup = new MobileNativeRateUs(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_RATE_MY_APP_HEADER"), LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_RATE_MY_APP_DESC"));
		vMNPopup.later = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_RATE_MY_APP_NOT_NOW");
		vMNPopup.yes = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_RATE_MY_APP_RATE_CARCASSONNE");
		vMNPopup.no = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_RATE_MY_APP_DONT_ASK_AGAIN");
		vMNPopup.SetAppleId(ApplicationManager.Instance.Configuration.RateMyAppConfig.AppleId);
		vMNPopup.SetAndroidAppUrl(ApplicationManager.Instance.Configuration.RateMyAppConfig.AndroidAppUrl);
		// Subscribed before Start so the result of the native dialog is not missed.
		vMNPopup.OnComplete += OnRatePopUpClose;
		
		vMNPopup.Start();
	}
	
	void OnRatePopUpClose(MNDialogResult aResult)
	{
		Debug.Log("JORDAN MainMenuScreen::OnRatePopUpClose result = " + aResult.ToString());
		// DECLINED and LATER both save false, RATED saves true, and any other result saves
		// nothing.
		switch (aResult)
		{
			case MNDialogResult.DECLINED:
			case MNDialogResult.LATER:
				IglooSaveGameManager.Instance.SaveRateMyAppPopupResult(false);
				break;
			case MNDialogResult.RATED:
				IglooSaveGameManager.Instance.SaveRateMyAppPopupResult(true);
				break;
		}

		DisplayRateMyAppCondition("MainMenuScreen::OnRatePopUpClose");
	}
	#endregion //Rate my app
	
	#region Test FTUE
	public void CheatShowFTUEPopup()
	{
		ShowFTUEPopup();
	}
	
	void ShowFTUEPopup()
	{
		// Ok removes the background and this screen before changing to TutoScene without a
		// transition. Cancel shows the decline popup.
		GenericPopup.Show(ELocalizationSections.UI_HUD.CARC_UI_FTUE_POPUP_MESSAGE.ToString(), ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.YesNo, (GenericPopup.EPopupResult result) =>
		                  {
			if(result == GenericPopup.EPopupResult.Ok)
			{
				ScreenManager.Instance.RemoveScreen(EScreen.BackGround);
				ScreenManager.Instance.RemoveScreen(this);
				GameSceneManager.Instance.ChangeSceneWithoutTransition(EScene.TutoScene);
			}
			
			if (result == GenericPopup.EPopupResult.Cancel)
			{
				ShowFTUEDeclinePopup();
			}
		});
		// Saved as soon as the popup opens, before any answer. The FTUE popup is therefore not
		// offered again at Start, whatever the player chooses.
		IglooSaveGameManager.Instance.SaveFTUE(true);
	}
	
	void ShowFTUEDeclinePopup()
	{
		GenericPopup.Show(ELocalizationSections.UI_HUD.CARC_UI_FTUE_DECLINED_POPUP_MESSAGE.ToString(), ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.Ok, (GenericPopup.EPopupResult result) =>
		                  {
		});
	}
	#endregion // Test FTUE
}
