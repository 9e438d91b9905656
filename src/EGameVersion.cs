/// <summary>
/// The game's versions: each value is a bit index in CarcGameInfo.GameVersions.
/// </summary>
public enum EGameVersion
{
	Base = 0,
	Abbot = 1,
	BigMeeple = 2,
	FarmersAndPigs = 3,
	Lakes = 4,
	Towers = 5,
	Last
}

public enum EMeepleType
{
	None,
	Follower,
	Abbot,
	BigFollower,
	Builder,
	Pig
}
