/// <summary>
/// Sound effects the game can play by name.
/// </summary>
public enum ESFXs {
	GameBegins,
	FeatureCompleted,
	LowClock,
}
