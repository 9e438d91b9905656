/// <summary>
/// The scenes the game can load, as GameSceneManager takes them.
/// </summary>
public enum EScene {
	MenuScene,
	GameScene,
	TutoScene,
}
