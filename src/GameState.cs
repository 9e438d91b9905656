using System.Collections.Generic;

/// <summary>
/// One move: a tile laid at (X, Y) turned Rotation quarter turns, and optionally a meeple on one of
/// its features. PlayerSlot -1 marks the start tile.
/// </summary>
public class GameEvent
{
	public int PlayerSlot;
	public string TileId;
	public int X;
	public int Y;
	public int Rotation;
	public int Feature = -1;
	public EMeepleType MeepleType = EMeepleType.Follower;
}

/// <summary>
/// The moves waiting to be played (from input or the server) and the move this device sent but the
/// server has not confirmed yet.
/// </summary>
public class GameState
{
	private readonly Queue<GameEvent> m_PendingEvents = new Queue<GameEvent>();

	public GameEvent TempEvent { get; set; }

	public bool AllGameEventDone => m_PendingEvents.Count == 0;

	public bool HasGameEventTemp => TempEvent != null;

	public void PushEvent(GameEvent aEvent)
	{
		m_PendingEvents.Enqueue(aEvent);
	}

	public GameEvent PopEvent()
	{
		return m_PendingEvents.Count > 0 ? m_PendingEvents.Dequeue() : null;
	}

	public void ClearEvents()
	{
		m_PendingEvents.Clear();
		TempEvent = null;
	}
}
