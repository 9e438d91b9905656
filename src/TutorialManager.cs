/// <summary>
/// The tutorial in progress: started on the tutorial game, stopped by Quit.
/// </summary>
public class TutorialManager : MonoSingleton<TutorialManager>
{
	public bool IsRunning { get; private set; }

	public void StartTutorial()
	{
		IsRunning = true;
		GameManager manager = MonoSingleton<GameManager>.Instance;
		if (manager != null && manager.GameInfo != null)
			manager.GameInfo.SetIsTutorial(true);
	}

	public void Quit()
	{
		IsRunning = false;
		GameManager manager = MonoSingleton<GameManager>.Instance;
		if (manager != null && manager.GameInfo != null)
			manager.GameInfo.SetIsTutorial(false);
	}
}
