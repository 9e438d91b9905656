/// <summary>
/// Who plays for a player. Agents that play by themselves choose a move for the drawn tile; the
/// others wait for moves pushed into the game state (input or the online service).
/// </summary>
public abstract class Agent
{
	public abstract EPlayerType PlayerType { get; }

	public virtual GameEvent ChooseMove(BoardState aBoard, Tile aTile, CarcPlayer aPlayer)
	{
		return null;
	}
}
