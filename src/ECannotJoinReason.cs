/// <summary>
/// Reasons a player may be refused when joining a game.
/// </summary>
public enum ECannotJoinReason {
	None,
	NotEnoughGamePlayed,
	NotEnoughKarma,
	NotEnoughRank,
}
