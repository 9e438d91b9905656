using System;
using System.Collections.Generic;

/// <summary>
/// Easy lays the tile anywhere it fits and never places a meeple. Medium also places a follower on
/// the new tile. Hard prefers the spot that touches the most tiles, which closes regions sooner.
/// </summary>
public class AIAgent : Agent
{
	private static readonly Random s_Random = new Random();

	public EAILevel AILevel { get; private set; }

	public AIAgent(EAILevel aLevel)
	{
		AILevel = aLevel;
	}

	public override EPlayerType PlayerType => EPlayerType.AI;

	public override GameEvent ChooseMove(BoardState aBoard, Tile aTile, CarcPlayer aPlayer)
	{
		List<GameEvent> moves = aBoard.GetValidPlacements(aTile);
		if (moves.Count == 0)
			return null;

		if (AILevel == EAILevel.Hard)
		{
			int best = -1;
			foreach (GameEvent move in moves)
				best = Math.Max(best, aBoard.CountNeighbours(move.X, move.Y));
			moves = moves.FindAll(m => aBoard.CountNeighbours(m.X, m.Y) == best);
		}

		// Online, every device with the game open plays the robot: its choice comes from the game and the turn.
		CarcGameInfo info = aPlayer.GameInfo;
		Random random = info != null && info.IsOnline ? new Random((MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails.game_id + info.CarcGameState.TurnPlayed).GetHashCode()) : s_Random;
		GameEvent chosen = moves[random.Next(moves.Count)];
		int followers;
		if (AILevel != EAILevel.Easy && aPlayer.MeeplesLeft.TryGetValue(EMeepleType.Follower, out followers) && followers > 1)
		{
			chosen.Feature = PreferredFeature(aTile);
			chosen.MeepleType = EMeepleType.Follower;
		}
		return chosen;
	}

	private static int PreferredFeature(Tile aTile)
	{
		ERegionType[] order = { ERegionType.Cloister, ERegionType.City, ERegionType.Road };
		foreach (ERegionType type in order)
		{
			int index = aTile.Features.FindIndex(f => f.Type == type);
			if (index >= 0)
				return index;
		}
		return -1;
	}
}
