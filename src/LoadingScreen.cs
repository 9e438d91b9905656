using allalor.screenmanager;

/// <summary>
/// Shown while a game or a scene loads.
/// </summary>
public class LoadingScreen : BaseScreen {
}
