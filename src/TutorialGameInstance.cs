/// <summary>
/// The tutorial's game: this device's player against the tutorial robot, a new game that no
/// local save fills or receives; the game info stays a tutorial's and leaving ends the tutorial.
/// </summary>
public class TutorialGameInstance : GameInstance
{
	protected override void CreateAllBaseComponents()
	{
		MonoSingleton<GameManager>.Instance.ResetLocalGameInfo();
		MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame = null;
		GameInfo.Reset();
		GameInfo.AddPlayer(new CarcPlayer(LoginPopup.AccountName, 0, new HumanAgent()));
		GameInfo.AddPlayer(new CarcPlayer("Robot", 1, new TutorialAgent()));
		base.CreateAllBaseComponents();
		GameInfo.SetIsTutorial(true);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (MonoSingleton<TutorialManager>.IsInstantiated)
			MonoSingleton<TutorialManager>.Instance.Quit();
	}
}
