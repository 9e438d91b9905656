using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The turn loop, run by GameInstance every frame once the game has started: draw a tile, take the
/// move pushed into the game state (input or server) or the one the current agent chooses, lay it,
/// score the regions it closed, then the next player. With no tile left: the final scoring and the
/// end sequence.
/// </summary>
public class GameFlow
{
	public enum EGamePhase
	{
		None,
		WaitStart,
		DrawTile,
		PlayTurn,
		WaitScoring,
		EndGame,
		Over
	}

	public EGamePhase Phase { get; private set; }
	public Tile CurrentTile { get; private set; }

	public void Initialize()
	{
		Phase = EGamePhase.WaitStart;
		CurrentTile = null;
	}

	public void Update()
	{
		GameManager manager = MonoSingleton<GameManager>.Instance;
		if (manager == null || manager.GamePaused || manager.Game == null || manager.Game.Board == null || manager.GameInfo == null)
			return;
		GameInstance game = manager.Game;
		CarcGameInfo info = manager.GameInfo;
		switch (Phase)
		{
			case EGamePhase.WaitStart:
				if (info.CarcGameState.IsStarted)
					Phase = EGamePhase.DrawTile;
				break;
			case EGamePhase.DrawTile:
				CurrentTile = MonoSingleton<TileManager>.Instance.DrawTile(game.Board.BoardState);
				game.HUD.SetCurrentPlayer(info.CurrentPlayer);
				Phase = CurrentTile != null ? EGamePhase.PlayTurn : EGamePhase.EndGame;
				break;
			case EGamePhase.PlayTurn:
				PlayTurn(manager, info);
				break;
			case EGamePhase.EndGame:
				EndGame(manager, info);
				break;
		}
	}

	/// <summary>
	/// A move for the current player, when that player is a human at this device and the tile fits
	/// there. The meeple goes on the given feature of the laid tile if the rules allow it.
	/// </summary>
	public bool PlayHumanMove(int aX, int aY, int aRotation, int aFeature = -1, EMeepleType aMeepleType = EMeepleType.Follower)
	{
		GameManager manager = MonoSingleton<GameManager>.Instance;
		CarcPlayer player = manager.GameInfo.CurrentPlayer;
		if (Phase != EGamePhase.PlayTurn || player == null || !player.IsMe() || !manager.Game.Board.BoardState.CanPlace(CurrentTile, aX, aY, aRotation))
			return false;
		manager.GameInfo.CarcGameState.PushEvent(new GameEvent { TileId = CurrentTile.m_Id, X = aX, Y = aY, Rotation = aRotation, Feature = aFeature, MeepleType = aMeepleType });
		return true;
	}

	public void OnQuitGame()
	{
		Phase = EGamePhase.Over;
		CurrentTile = null;
		GameManager manager = MonoSingleton<GameManager>.Instance;
		if (manager != null && manager.GameInfo != null)
			manager.GameInfo.CarcGameState.ClearEvents();
	}

	private void PlayTurn(GameManager aManager, CarcGameInfo aInfo)
	{
		GameInstance game = aManager.Game;
		CarcPlayer player = aInfo.CurrentPlayer;
		if (player == null)
			return;
		GameEvent move = aInfo.CarcGameState.PopEvent() ?? player.Agent.ChooseMove(game.Board.BoardState, CurrentTile, player);
		if (move == null)
			return;
		if (move.TileId != CurrentTile.m_Id || !game.Board.BoardState.CanPlace(CurrentTile, move.X, move.Y, move.Rotation))
		{
			Debug.LogWarning("GameFlow::PlayTurn move refused: " + move.TileId + " at " + move.X + "," + move.Y);
			return;
		}

		move.PlayerSlot = player.SlotIndex;
		MonoSingleton<TileManager>.Instance.TakeTile(CurrentTile.m_Id);
		List<Region> closed = game.Board.PlaceTile(CurrentTile, move.X, move.Y, move.Rotation);
		if (move.Feature >= 0 && game.Board.PlaceMeeple(player, move.X, move.Y, move.Feature, move.MeepleType) == null)
			move.Feature = -1;
		if (game.RegionViewerActive)
			game.RefreshRegionViewer();
		aInfo.CarcGameState.RecordMove(move, true);
		CurrentTile = null;

		// Owners score the region; every meeple in it goes back, shown one by one in the main game.
		game.ClearRegionToAnimClose();
		foreach (Region region in closed)
		{
			ScoreRegion(game, region);
			foreach (MeepleData meeple in region.Meeples.FindAll(m => m.IsOnBoard))
				game.AddRegionToAnimClose(meeple, region);
		}
		if (aInfo.IsOnline && player.IsMe())
			MonoSingleton<NordadexManager>.Instance.DowManager.SendMove(move);
		if (game.m_RegionToClose.Count > 0 && game.IsMainThread && !aInfo.CarcGameState.IsLoading && aManager.CamTarget != null)
		{
			Phase = EGamePhase.WaitScoring;
			game.StartCoroutine(game.StartAnimPointsCloseRegion(() => Phase = EGamePhase.DrawTile));
			return;
		}
		game.m_RegionToClose.ForEach(entry => ReturnMeeple(aManager, entry.Item1));
		game.ClearRegionToAnimClose();
		Phase = EGamePhase.DrawTile;
	}

	/// <summary>
	/// Open regions score for their owners (cities one per tile, fields three per closed city),
	/// every meeple goes back, achievements are checked and the end sequence starts.
	/// </summary>
	private void EndGame(GameManager aManager, CarcGameInfo aInfo)
	{
		GameInstance game = aManager.Game;
		foreach (Region region in game.Board.BoardState.GetAllRootRegions())
		{
			List<MeepleData> meeples = region.Meeples.FindAll(m => m.IsOnBoard);
			if (meeples.Count == 0)
				continue;
			ScoreRegion(game, region);
			meeples.ForEach(m => ReturnMeeple(aManager, m));
		}
		Phase = EGamePhase.Over;
		List<CarcPlayer> winners = game.ScoreSystem.GetWinners();
		MonoSingleton<IglooSaveGameManager>.Instance.SaveGamePlayed(winners.Exists(p => p.IsMeReally()));
		if (MonoSingleton<AchievementManager>.Instance != null)
			MonoSingleton<AchievementManager>.Instance.OnGameEnded(aInfo.Players, winners);
		game.StartEndOfGameSequence();
	}

	/// <summary>
	/// The region's points go to each of its owners.
	/// </summary>
	private static void ScoreRegion(GameInstance aGame, Region aRegion)
	{
		int points = aRegion.GetPoints();
		foreach (CarcPlayer owner in aRegion.GetRegionOwners())
			aGame.ScoreSystem.AddPoints(owner, points);
	}

	private static void ReturnMeeple(GameManager aManager, MeepleData aMeeple)
	{
		aMeeple.Owner.ReturnMeepleToPlayer(aMeeple);
		if (aMeeple.MeepleObject == null)
			return;
		MeepleAnimManager animManager = aManager.Game.GetComponent<MeepleAnimManager>();
		if (animManager != null)
			animManager.SetActiveAnimator(aMeeple.MeepleObject.GetComponent<MeepleBounce>(), false);
		if (aManager.PoolCreatorGame != null)
			aManager.PoolCreatorGame.ReturnObject(aMeeple.MeepleObject);
		else
			Object.Destroy(aMeeple.MeepleObject);
		aMeeple.MeepleObject = null;
	}
}
