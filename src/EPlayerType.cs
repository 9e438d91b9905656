/// <summary>
/// Who controls a player, its AI level and its presence.
/// </summary>
public enum EPlayerType
{
	Human,
	AI,
	Tutorial
}

public enum EAILevel
{
	Easy,
	Medium,
	Hard
}

public enum EPlayerPresence
{
	Absent,
	Present,
	InGame
}
