using allalor.screenmanager;
using frima.localization.driver;

/// <summary>
/// The options: a button per language of the game makes it the driver's language, and the open
/// labels follow; a button plays the tutorial.
/// </summary>
public class OptionMenu : BaseScreen {
	protected override void Awake() {
		base.Awake();
		foreach (LanguageAndCulture language in LocalizationDriver.Languages) {
			ScreenLayouts.MakeButton(transform, "Language_" + language.TwoLetterCode, language.Culture.Parent.NativeName, () => LocalizationDriver.Current.SetLanguage(language));
		}
	}

	public void OnTutorialClick() {
		MonoSingleton<GameManager>.Instance.LoadTuto();
	}

	public void OnBackClick() {
		ScreenLayouts.BackToMainMenu(this);
	}
}
