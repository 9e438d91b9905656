using System.Collections;

public class ApplicationManager : MonoSingleton<ApplicationManager> {
	public ApplicationConfiguration m_Configuration = new ApplicationConfiguration();

	/// <summary>
	/// Reads the live configuration; false while no ApplicationManager exists.
	/// </summary>
	public static bool useDebugLog {
		get { return IsInstantiated && Instance.m_Configuration != null && Instance.m_Configuration.UseDebugLog; }
	}

	public ApplicationConfiguration Configuration { get { return m_Configuration; } }

	/// <summary>
	/// True from boot until the first main menu has run its Start.
	/// </summary>
	public bool IsAppBoot { get; private set; }

	protected override void Init() {
		IsAppBoot = true;
		StartCoroutine(WaitFirstMainMenu());
	}

	private IEnumerator WaitFirstMainMenu() {
		while (FindObjectOfType<MainMenuScreen>() == null) {
			yield return null;
		}
		// A menu present now has its Start run at the next frame, before coroutines resume.
		yield return null;
		IsAppBoot = false;
	}
}
