using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Profile, settings and store purchases, each a JSON file under Application.persistentDataPath,
/// and the local saved games in the folder GameManager.SAVEGAME_PATH there.
/// </summary>
public class IglooSaveGameManager : MonoSingleton<IglooSaveGameManager> {
	private const string PROFILE_FILE = "Profile.json";
	private const string SETTINGS_FILE = "Settings.json";
	private const string IAP_STORE_FILE = "IAPStore.json";

	public ProfileData DataProfile { get; private set; }
	public SettingsData DataSettings { get; private set; }
	public IAPStoreData DataIAPStore { get; private set; }

	/// <summary>
	/// The file name the current local game saves to; null when it has none.
	/// </summary>
	public string CurrentSaveGame { get; set; }

	/// <summary>
	/// The saved-games folder, found anew on each use.
	/// </summary>
	public string SaveGamePath {
		get { return Path.Combine(Application.persistentDataPath, GameManager.SAVEGAME_PATH); }
	}

	public int LocalSaveGameCount { get { return SaveGameDataManager.Count(SaveGamePath); } }

	protected override void Init() {
		DataProfile = Load<ProfileData>(PROFILE_FILE);
		DataSettings = Load<SettingsData>(SETTINGS_FILE);
		DataIAPStore = Load<IAPStoreData>(IAP_STORE_FILE);
	}

	public List<SaveGameDataManager.SaveGameStruct> GetLocalSaveGames() {
		return SaveGameDataManager.ReadAll(SaveGamePath);
	}

	/// <summary>
	/// A file name no local save uses yet, for a new local game.
	/// </summary>
	public string CreateNewSaveGameName() {
		int index = 1;
		while (File.Exists(SaveGameDataManager.GetPath(SaveGamePath, GameManager.SAVEGAME_FILENAME + index))) {
			index++;
		}
		return GameManager.SAVEGAME_FILENAME + index;
	}

	public void SaveGame(string aFileName, string aData, bool aResetSaveGamePath) {
		SaveGameDataManager.Write(SaveGamePath, aFileName, aData);
	}

	public void DeleteSaveGame(string aFileName) {
		string path = SaveGameDataManager.GetPath(SaveGamePath, aFileName);
		if (File.Exists(path)) {
			File.Delete(path);
		}
	}

	public void SaveFTUE(bool aShown) {
		DataSettings.m_FTUE = aShown;
		SaveSettings();
	}

	/// <summary>
	/// Rated: the prompt is not shown again. Not rated (declined or later): it may come back later,
	/// counted from now and from the games played so far.
	/// </summary>
	public void SaveRateMyAppPopupResult(bool aRated) {
		DataProfile.m_ShouldRatePopupBeShown = !aRated;
		DataProfile.m_ShouldRatePopupBeShownLater = !aRated;
		DataProfile.m_LastTimeRatePopupDisplayed = DateTime.Now.ToBinary();
		DataProfile.m_NbGamesPlayedLastTimeRatePopupShown = DataProfile.m_GamePlayed;
		SaveProfile();
	}

	/// <summary>
	/// Counts a finished game for the rate-my-app rules.
	/// </summary>
	public void SaveGamePlayed(bool aWon) {
		DataProfile.m_GamePlayed++;
		DataProfile.m_IsLastGameWon = aWon;
		SaveProfile();
	}

	public void SaveProfile() {
		Write(PROFILE_FILE, DataProfile);
	}

	public void SaveSettings() {
		Write(SETTINGS_FILE, DataSettings);
	}

	public void SaveIAPStore() {
		Write(IAP_STORE_FILE, DataIAPStore);
	}

	private static T Load<T>(string aFile) where T : new() {
		string path = Path.Combine(Application.persistentDataPath, aFile);
		if (File.Exists(path)) {
			try {
				T data = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
				if (data != null) {
					return data;
				}
			} catch (Exception e) {
				Debug.LogWarning("IglooSaveGameManager::Load " + aFile + " unreadable, defaults used: " + e.Message);
			}
		}
		return new T();
	}

	private static void Write(string aFile, object aData) {
		File.WriteAllText(Path.Combine(Application.persistentDataPath, aFile), JsonConvert.SerializeObject(aData, Formatting.Indented));
	}
}
