using com.zenmerix;

public class GameOptions
{
	public GameConfiguration.GameMode GameMode;
	/// <summary>Each player's time for the whole game; 0 means no limit.</summary>
	public double TimeoutSeconds;
	public int MinPlayers;
	public int MaxPlayers;
	public bool Ranked;
}

/// <summary>
/// The versions and options of an online game's configuration.
/// </summary>
public class CarcGameConfigurationData
{
	public MaskFlag GameVersions = new MaskFlag();
	public GameOptions GameOptions = new GameOptions();
}
