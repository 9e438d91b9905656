using com.zenmerix;

/// <summary>
/// What the online manager keeps of the session: the signed-in player (null while not signed in)
/// and the online game being played or waited for.
/// </summary>
public class Persistence {
	public Player ConnectedPlayer { get; internal set; }
	public GameDetails CurrentGameDetails { get; set; }
}
