using System.Linq;
using allalor.screenmanager;
using com.zenmerix.async;

/// <summary>
/// A button per local save (showing its players) and per ongoing online game of the signed-in
/// user (showing its name), each resuming that game.
/// </summary>
public class ResumeGameScreen : BaseScreen {
	void Start() {
		foreach (SaveGameDataManager.SaveGameStruct save in MonoSingleton<IglooSaveGameManager>.Instance.GetLocalSaveGames()) {
			CarcGameInfo info = new CarcGameInfo("ResumeGameScreen");
			info.FillGameStateFromData(save.m_Data.m_GameData);
			ScreenLayouts.MakeButton(transform, "Save_" + save.m_StorageFile.FileName, string.Join(", ", info.Players.Select(p => p.Name)), () => MonoSingleton<GameManager>.Instance.ResumeLocalGame(save));
		}
		foreach (StatusReport game in MonoSingleton<NordadexManager>.Instance.GetOnlineGameOnGoing) {
			long id = game.game_id;
			ScreenLayouts.MakeButton(transform, "Game_" + id, string.Format(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_GAME_NAME_DEFAULT"), game.players[0].name), () => MonoSingleton<GameManager>.Instance.ResumeOnlineGame(id));
		}
	}

	public void OnBackClick() {
		ScreenLayouts.BackToMainMenu(this);
	}
}
