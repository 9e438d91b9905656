/// <summary>
/// A person: the move comes from GameFlow.PlayHumanMove (or the server for another person online).
/// </summary>
public class HumanAgent : Agent
{
	public override EPlayerType PlayerType => EPlayerType.Human;
}
