using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

/// <summary>
/// The course of a game: turns played, the moves laid (start tile first) and, for a save, the
/// players and the pile.
/// </summary>
public class CarcGameState : GameState
{
	private class SaveData
	{
		public int GameVersions;
		public int TurnPlayed;
		public List<SavePlayer> Players = new List<SavePlayer>();
		public List<GameEvent> Moves = new List<GameEvent>();
		public List<string> TilesLeft;
	}

	private class SavePlayer
	{
		public int Slot;
		public int LocalId;
		public int WWWId;
		public string Name;
		public EPlayerType Agent;
		public EAILevel AILevel;
		public float[] Color;
		public int Score;
		public List<SaveMeeple> Meeples = new List<SaveMeeple>();
	}

	private class SaveMeeple
	{
		public EMeepleType Type;
		public int X;
		public int Y;
		public int Feature;
	}

	private static readonly JsonConverter[] s_Converters = { new StringEnumConverter() };

	private readonly CarcGameInfo m_Info;

	public int TurnPlayed { get; private set; }
	public bool IsStarted { get; private set; }
	public bool IsLoading { get; set; }
	public List<GameEvent> Moves { get; private set; }
	/// <summary>The pile of a loaded save, in order; null for a new game.</summary>
	public List<string> SavedTilesLeft { get; private set; }

	public CarcGameState(CarcGameInfo aInfo)
	{
		m_Info = aInfo;
		Moves = new List<GameEvent>();
	}

	public void StartGame()
	{
		IsStarted = true;
		IsLoading = false;
	}

	public void RecordMove(GameEvent aMove, bool aEndsTurn)
	{
		Moves.Add(aMove);
		if (aEndsTurn)
			TurnPlayed++;
	}

	/// <summary>
	/// The pile comes from the TileManager once the game has started. JSON: GameVersions (the mask), TurnPlayed, Players (Slot, LocalId, WWWId, Name, Agent,
	/// AILevel, Color [r,g,b,a], Score, Meeples on the board [Type, X, Y, Feature]), Moves
	/// (PlayerSlot, TileId, X, Y, Rotation, Feature, MeepleType) and TilesLeft (tile ids in order).
	/// </summary>
	public string GetSaveGameData()
	{
		SaveData data = new SaveData { GameVersions = m_Info.GameVersions.FlagValue, TurnPlayed = TurnPlayed, Moves = Moves, TilesLeft = SavedTilesLeft };
		TileManager tileManager = MonoSingleton<TileManager>.IsInstantiated ? MonoSingleton<TileManager>.Instance : null;
		if (IsStarted && tileManager != null && tileManager.StartTile != null)
			data.TilesLeft = tileManager.GetTilesLeftIds();
		foreach (CarcPlayer player in m_Info.Players)
		{
			AIAgent ai = player.Agent as AIAgent;
			data.Players.Add(new SavePlayer
			{
				Slot = player.SlotIndex, LocalId = player.LocalPlayerID, WWWId = player.WWWPlayerID, Name = player.Name,
				Agent = player.Agent.PlayerType, AILevel = ai != null ? ai.AILevel : EAILevel.Medium,
				Color = new[] { player.PlayerColor.r, player.PlayerColor.g, player.PlayerColor.b, player.PlayerColor.a },
				Score = player.Score,
				Meeples = player.MeeplesOnBoard.Where(m => m.Region == null || !m.Region.IsClosed).Select(m => new SaveMeeple { Type = m.Type, X = m.TileX, Y = m.TileY, Feature = m.Feature }).ToList()
			});
		}
		return JsonConvert.SerializeObject(data, s_Converters);
	}

	/// <summary>
	/// Reads a save back: the players replace the game's (online, the seats stay and take their saved
	/// score and meeples), and the board is laid again by Board.Initialize.
	/// </summary>
	public void Load(string aData)
	{
		SaveData data = JsonConvert.DeserializeObject<SaveData>(aData, s_Converters);
		if (data == null)
			return;
		List<CarcPlayer> seats = m_Info.IsOnline ? m_Info.Players : new List<CarcPlayer>();
		m_Info.PlayersBySlotIndex.Clear();
		m_Info.GameVersions.FlagValue = data.GameVersions;
		foreach (SavePlayer saved in data.Players.OrderBy(p => p.Slot))
		{
			CarcPlayer player = seats.Find(p => p.WWWPlayerID == saved.WWWId);
			if (player == null)
			{
				Agent agent = saved.Agent == EPlayerType.AI ? new AIAgent(saved.AILevel) : saved.Agent == EPlayerType.Tutorial ? new TutorialAgent() : new HumanAgent();
				player = new CarcPlayer(saved.Name, saved.LocalId, agent) { WWWPlayerID = saved.WWWId };
				if (saved.Color != null && saved.Color.Length == 4)
					player.PlayerColor = new Color(saved.Color[0], saved.Color[1], saved.Color[2], saved.Color[3]);
			}
			player.Score = saved.Score;
			foreach (SaveMeeple meeple in saved.Meeples)
				player.MeeplesOnBoard.Add(new MeepleData { Owner = player, Type = meeple.Type, TileX = meeple.X, TileY = meeple.Y, Feature = meeple.Feature, IsOnBoard = true });
			m_Info.AddPlayer(player, saved.Slot);
		}
		TurnPlayed = data.TurnPlayed;
		Moves = data.Moves ?? new List<GameEvent>();
		SavedTilesLeft = data.TilesLeft;
		IsStarted = false;
		ClearEvents();
	}
}
