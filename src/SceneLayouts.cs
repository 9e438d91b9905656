using System;
using System.Collections.Generic;
using allalor.screenmanager;
using Frima.Igloo.Sound;
using NodeEditorFramework;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// What each scene holds, built in code: the boot scene's persistent managers with their
/// inspector values, the menu scene (the main menu opens at app boot), and the game and tutorial
/// scenes' game instance, board, camera and camera target; the tutorial's camera follows the main
/// one and shows the tutorial's text (its first key).
/// </summary>
public static class SceneLayouts {
	/// <summary>Service addresses; a run or a test points them elsewhere before BuildBoot.</summary>
	public static string PingURL = "http://127.0.0.1:8079/generate_204";
	public static string AvatarsLocation = "http://127.0.0.1:8079/images/avatars/{0}";
	public static string UploadedAvatarsLocation = "http://127.0.0.1:8079/avatars/{0}";
	public static string BuildVersion = OnlineVersionChecker.DEFAULT_VERSION;

	/// <summary>
	/// Karma values of the minimum karma levels (lowest first): five bands over 0 to 100.
	/// </summary>
	public static readonly int[] KarmaLevels = { 0, 20, 40, 60, 80 };

	public static readonly Color[] PlayerColors = {
		new Color(0.85f, 0.15f, 0.15f), new Color(0.15f, 0.35f, 0.85f), new Color(0.15f, 0.65f, 0.2f),
		new Color(0.95f, 0.8f, 0.1f), new Color(0.15f, 0.15f, 0.15f), new Color(0.6f, 0.25f, 0.7f)
	};

	private static readonly string[] s_VersionTitleKeys = {
		"CARC_UI_STORE_TITLE_BASE_GAME", "CARC_UI_STORE_TITLE_EXPANSION_1", "CARC_UI_STORE_TITLE_EXPANSION_2",
		"CARC_UI_STORE_TITLE_EXPANSION_3", "CARC_UI_STORE_TITLE_EXPANSION_4", "CARC_UI_STORE_TITLE_EXPANSION_5"
	};

	public static void BuildBoot() {
		Persistent<ApplicationManager>(m => {
			m.m_Configuration = new ApplicationConfiguration {
				UseFTUEPopup = true,
				m_PercentLowClock = 0.1f,
				RateMyAppConfig = new RateMyAppConfiguration { NumberOfGamesBeforeRatePopup = 20, NumberOfDaysBeforeRatePopup = 2 }
			};
		});
		Persistent<ConnectionManager>(m => {
			ScreenLayouts.SetField(m, "m_PingURL", PingURL);
			ScreenLayouts.SetField(m, "m_PingDelay", 5f);
			ScreenLayouts.SetField(m, "m_PingEnabled", true);
			ScreenLayouts.SetField(m, "m_WarnOnlyOneTime", true);
			ScreenLayouts.SetField(m, "m_WarnOnReconnect", false);
		});
		Persistent<AvatarSpriteManager>(m => {
			m.m_DefaultAvatarSprite = ScreenLayouts.MakeSprite("DefaultAvatar", 64);
			AvatarSpriteManager.m_DowAvatarsLocation = AvatarsLocation;
			AvatarSpriteManager.m_UploadedAvatarsLocation = UploadedAvatarsLocation;
		});
		Persistent<BuildInfoManager>(m => {
			BuildInfoConfig config = ScriptableObject.CreateInstance<BuildInfoConfig>();
			ScreenLayouts.SetField(config, "m_BuildJsonFile", new TextAsset("{\"build_number\":1,\"next_milestone\":\"INTERNAL\",\"revision\":0,\"version\":\"" + BuildVersion + "\"}"));
			ScreenLayouts.SetField(m, "m_BuildInfoConfig", config);
			m.ForceReloadInfoData();
		});
		Persistent<TileManager>(m => m.m_RandomSeed = 0);
		Persistent<AchievementManager>(m => {
			m.m_Achievements = new List<AchievementData> {
				new AchievementData { m_Type = EAchievementType.FirstGame, m_NameId = "CARC_UI_ACHIEVEMENT_FIRST_GAME", m_Icon = ScreenLayouts.MakeSprite("AchievementFirstGame") },
				new AchievementData { m_Type = EAchievementType.FirstVictory, m_NameId = "CARC_UI_ACHIEVEMENT_FIRST_VICTORY", m_Icon = ScreenLayouts.MakeSprite("AchievementFirstVictory") },
				new AchievementData { m_Type = EAchievementType.HundredPoints, m_NameId = "CARC_UI_ACHIEVEMENT_HUNDRED_POINTS", m_Icon = ScreenLayouts.MakeSprite("AchievementHundredPoints") }
			};
		});
		Persistent<CarcaStoreDataManager>(m => {
			m.m_StoreItems = new List<StoreItem>();
			for (int i = 0; i < (int)EGameVersion.Last; ++i) {
				m.m_StoreItems.Add(new StoreItem { Version = (EGameVersion)i, TitleKey = s_VersionTitleKeys[i], CanBePurchased = i > 0, VisibleOnStore = i > 0 });
			}
		});
		Persistent<GameManager>(BindGameManager);
		if (!MonoSingleton<Allalor.Igloo.CheatManager.CheatManager>.IsInstantiated) {
			GameObject cheats = new GameObject("CarcCheatManager");
			cheats.AddComponent<CarcCheatManager>();
			Object.DontDestroyOnLoad(cheats);
		}
	}

	/// <summary>
	/// Colours for six players, karma levels, a version entry per game version, and the pools
	/// (the game pool holds the board's meeples), all under the manager's object.
	/// </summary>
	private static void BindGameManager(GameManager aManager) {
		int count = GameManager.MAX_PLAYERS;
		aManager.m_PlayerColor = (Color[])PlayerColors.Clone();
		aManager.m_PlayerPanelBackGroundColor = Array.ConvertAll(PlayerColors, c => Color.Lerp(c, Color.black, 0.5f));
		aManager.m_TileSectionAlphaBlendPerColor = new float[count];
		aManager.m_PlayersSetting = new EPlayerType[count];
		for (int i = 0; i < count; ++i) {
			aManager.m_TileSectionAlphaBlendPerColor[i] = 0.5f;
			aManager.m_PlayersSetting[i] = i == 0 ? EPlayerType.Human : EPlayerType.AI;
		}
		aManager.m_DefaultPlayerClockFormat = EPlayerClockTimeFormat.HighestDivisibleMaxIsDays;
		aManager.m_RobotSwapActiveColor = new Color(0.2f, 0.75f, 0.3f);
		aManager.m_RobotSwapInactiveColor = new Color(0.5f, 0.5f, 0.5f);
		aManager.m_FriendPresentActiveColor = new Color(0.95f, 0.75f, 0.1f);
		aManager.m_FriendPresentInactiveColor = new Color(0.5f, 0.5f, 0.5f);
		aManager.m_DotOnlineColor = new Color(0.2f, 0.8f, 0.2f);
		aManager.m_DotOfflineColor = new Color(0.8f, 0.2f, 0.2f);
		aManager.m_KarmaLevel = new List<int>(KarmaLevels);
		aManager.m_ExpansionData = new ExpansionData[(int)EGameVersion.Last];
		for (int i = 0; i < aManager.m_ExpansionData.Length; ++i) {
			aManager.m_ExpansionData[i] = new ExpansionData { m_Expansion = (EGameVersion)i, m_TitleKey = s_VersionTitleKeys[i], m_Icon = ScreenLayouts.MakeSprite("Version" + (EGameVersion)i) };
		}
		GameObject prefabs = ScreenLayouts.Child(aManager.transform, "Prefabs");
		prefabs.SetActive(false);
		GameObject meeple = ScreenLayouts.Child(prefabs.transform, Board.MEEPLE_OBJECT);
		meeple.AddComponent<MeepleBounce>().m_Animator = meeple.AddComponent<Animator>();
		aManager.PoolCreatorGame = ScreenLayouts.Child(aManager.transform, "PoolCreatorGame").AddComponent<PoolCreator>();
		aManager.PoolCreatorGame.m_Pools.Add(new PoolCreator.PoolItem { m_Prefab = meeple, m_Count = 8 });
		aManager.PoolCreatorMenu = ScreenLayouts.Child(aManager.transform, "PoolCreatorMenu").AddComponent<PoolCreator>();
	}

	public static void Build(EScene aScene) {
		switch (aScene) {
			case EScene.MenuScene:
				BuildCamera("MenuCamera");
				if (MonoSingleton<ApplicationManager>.Instance.IsAppBoot && !MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.MainMenuScreen)) {
					MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.MainMenuScreen);
				}
				break;
			case EScene.GameScene:
				BuildGame<GameInstance>();
				break;
			case EScene.TutoScene:
				BuildGame<TutorialGameInstance>();
				GameObject tutorial = new GameObject("TutorialCamera");
				tutorial.SetActive(false);
				tutorial.AddComponent<TutorialCamera>();
				tutorial.AddComponent<TutorialLocalizationComponent>().m_TextMeshPro = tutorial.AddComponent<TMPro.TextMeshProUGUI>();
				tutorial.SetActive(true);
				MonoSingleton<TutorialManager>.Instance.StartTutorial();
				break;
		}
	}

	/// <summary>
	/// The camera with its controller, the camera target (it registers as GameManager.CamTarget)
	/// and the game instance with its board, meeple animation manager, AI canvas and ambient sound
	/// prefab (kept in an inactive holder, so its clone plays). GameInstance.Start registers the
	/// instance with GameManager.
	/// </summary>
	private static GameInstance BuildGame<T>() where T : GameInstance {
		GameObject camera = BuildCamera("Main Camera");
		camera.SetActive(false);
		CameraController controller = camera.AddComponent<CameraController>();
		controller.CloudProjector = ScreenLayouts.Child(camera.transform, "CloudProjector");

		GameObject target = new GameObject("CameraTarget");
		target.SetActive(false);
		target.AddComponent<CameraTarget>().m_CameraController = controller;

		GameObject game = new GameObject("GameInstance");
		game.SetActive(false);
		GameInstance instance = game.AddComponent<T>();
		game.AddComponent<MeepleAnimManager>();
		instance.Board = ScreenLayouts.Child(game.transform, "Board").AddComponent<Board>();
		instance.AICanvas = ScriptableObject.CreateInstance<AICanvas>();
		GameObject prefabs = ScreenLayouts.Child(game.transform, "Prefabs");
		prefabs.SetActive(false);
		instance.AmbientSoundControllerPrefab = ScreenLayouts.Child(prefabs.transform, "AmbientSound").AddComponent<AudioController>();

		camera.SetActive(true);
		target.SetActive(true);
		game.SetActive(true);
		return instance;
	}

	private static GameObject BuildCamera(string aName) {
		GameObject camera = new GameObject(aName);
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0f, 8f, -6f);
		camera.AddComponent<Camera>();
		return camera;
	}

	/// <summary>
	/// Builds T's object inactive, lets aSetup set its inspector values, keeps it across scene
	/// loads, then activates it (Awake and Init run then). A manager already live gets the values.
	/// </summary>
	private static T Persistent<T>(Action<T> aSetup) where T : MonoSingleton<T>, new() {
		if (MonoSingleton<T>.IsInstantiated) {
			T live = MonoSingleton<T>.Instance;
			aSetup(live);
			return live;
		}
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		T manager = go.AddComponent<T>();
		aSetup(manager);
		Object.DontDestroyOnLoad(go);
		go.SetActive(true);
		return manager;
	}
}
