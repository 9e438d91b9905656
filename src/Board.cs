using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board in the scene: its BoardState plus an object per tile and per meeple. Soft copies
/// (for the AI) keep the state only.
/// </summary>
public class Board : MonoBehaviour
{
	public const float TILE_SIZE = 1f;
	private const float SLOT_OFFSET = 0.3f;
	/// <summary>The name of meeple objects, and of the game pool's meeple prefab when it has one.</summary>
	public const string MEEPLE_OBJECT = "Meeple";

	private readonly BoardState m_BoardState = new BoardState();
	private readonly Dictionary<(int, int), GameObject> m_TileObjects = new Dictionary<(int, int), GameObject>();

	public BoardState BoardState => m_BoardState;

	public bool IsSoftCopy { get; private set; }

	private static CarcGameInfo GameInfo
	{
		get { return MonoSingleton<GameManager>.Instance != null ? MonoSingleton<GameManager>.Instance.GameInfo : null; }
	}

	/// <summary>
	/// Starts an empty board. A resumed game lays its saved tiles again, in order, puts back the
	/// meeples its players had on the board and the pile as it was; IsLoading stays on until the
	/// game starts.
	/// </summary>
	public IEnumerator Initialize()
	{
		Clean();
		yield return null;
		CarcGameInfo info = GameInfo;
		if (info == null || info.CarcGameState.Moves.Count == 0)
			yield break;

		CarcGameState state = info.CarcGameState;
		state.IsLoading = true;
		TileManager tileManager = MonoSingleton<TileManager>.Instance;
		foreach (GameEvent move in state.Moves)
		{
			Tile tile = tileManager.TakeTile(move.TileId);
			if (tile != null && m_BoardState.CanPlace(tile, move.X, move.Y, move.Rotation))
				PlaceTile(tile, move.X, move.Y, move.Rotation);
			else
				Debug.LogWarning("Board::Initialize cannot lay saved tile " + move.TileId);
		}
		foreach (CarcPlayer player in info.Players)
		{
			foreach (MeepleData meeple in player.MeeplesOnBoard)
			{
				Region region = m_BoardState.GetRegion(meeple.TileX, meeple.TileY, meeple.Feature);
				if (region != null)
					AttachMeeple(region, meeple);
			}
		}
		if (state.SavedTilesLeft != null)
			tileManager.RestoreTilesLeft(state.SavedTilesLeft);
		yield return null;
	}

	/// <summary>
	/// Lays the start tile on an empty board (a resumed board has it already), then calls back on
	/// the next frame.
	/// </summary>
	public void ShowFirstTile(Action aOnShown)
	{
		if (m_BoardState.TileCount == 0)
		{
			Tile start = MonoSingleton<TileManager>.Instance.StartTile;
			if (start != null)
			{
				PlaceTile(start, 0, 0, 0);
				if (GameInfo != null)
					GameInfo.CarcGameState.RecordMove(new GameEvent { PlayerSlot = -1, TileId = start.m_Id }, false);
			}
		}
		StartCoroutine(CallNextFrame(aOnShown));
	}

	private IEnumerator CallNextFrame(Action aAction)
	{
		yield return null;
		aAction.SafeInvoke();
	}

	public List<Region> PlaceTile(Tile aTile, int aX, int aY, int aRotation)
	{
		List<Region> closed = m_BoardState.PlaceTile(aTile, aX, aY, aRotation);
		if (!IsSoftCopy)
		{
			GameObject tileObject = new GameObject("Tile_" + aX + "_" + aY + "_" + aTile.m_Id);
			tileObject.transform.SetParent(transform);
			tileObject.transform.position = new Vector3(aX * TILE_SIZE, 0f, aY * TILE_SIZE);
			tileObject.transform.rotation = Quaternion.Euler(0f, 90f * aRotation, 0f);
			m_TileObjects[(aX, aY)] = tileObject;
		}
		return closed;
	}

	/// <summary>
	/// Takes a meeple from the player's supply and puts it on the feature of the tile at (x, y) when
	/// the rules allow it; null otherwise.
	/// </summary>
	public MeepleData PlaceMeeple(CarcPlayer aPlayer, int aX, int aY, int aFeature, EMeepleType aType)
	{
		Region region = m_BoardState.GetRegion(aX, aY, aFeature);
		if (!BoardState.CanPlaceMeeple(aPlayer, region, aType) || !aPlayer.TakeMeeple(aType))
			return null;
		MeepleData meeple = new MeepleData { Owner = aPlayer, Type = aType, TileX = aX, TileY = aY, Feature = aFeature };
		aPlayer.MeeplesOnBoard.Add(meeple);
		AttachMeeple(region, meeple);
		return meeple;
	}

	private void AttachMeeple(Region aRegion, MeepleData aMeeple)
	{
		m_BoardState.AddMeeple(aRegion, aMeeple);
		GameObject tileObject;
		if (IsSoftCopy || !m_TileObjects.TryGetValue((aMeeple.TileX, aMeeple.TileY), out tileObject))
			return;

		PlacedTile placed = m_BoardState.GetTile(aMeeple.TileX, aMeeple.TileY);
		TileFeature feature = placed.Tile.Features[aMeeple.Feature];
		Vector3 offset = Vector3.zero;
		Vector3[] sides = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };
		for (int side = 0; side < 4; ++side)
		{
			if (Tile.Covers(feature, side, placed.Rotation))
				offset += sides[side] * SLOT_OFFSET;
		}
		GameObject slot = new GameObject("MeepleSlot_" + aMeeple.Feature);
		slot.transform.SetParent(tileObject.transform);
		slot.transform.position = tileObject.transform.position + offset;
		aMeeple.MeepleSlot = slot.transform;

		GameManager manager = MonoSingleton<GameManager>.Instance;
		PoolCreator pool = manager != null ? manager.PoolCreatorGame : null;
		GameObject meepleObject = pool != null && pool.m_Pools.Exists(p => p.m_Prefab != null && p.m_Prefab.name == MEEPLE_OBJECT)
			? pool.GetObject(MEEPLE_OBJECT) : new GameObject(MEEPLE_OBJECT);
		meepleObject.transform.SetParent(slot.transform);
		meepleObject.transform.position = slot.transform.position;
		MeepleBounce bounce = meepleObject.GetComponent<MeepleBounce>();
		if (bounce == null)
			bounce = meepleObject.AddComponent<MeepleBounce>();
		aMeeple.MeepleObject = meepleObject;

		GameInstance game = manager != null ? manager.Game : null;
		MeepleAnimManager animManager = game != null ? game.GetComponent<MeepleAnimManager>() : null;
		if (animManager != null)
			animManager.SetActiveAnimator(bounce, true);
	}

	/// <summary>
	/// Empties the board and destroys its tile and meeple objects.
	/// </summary>
	public void Clean()
	{
		m_BoardState.Clear();
		foreach (GameObject tileObject in m_TileObjects.Values)
		{
			if (tileObject != null)
				Destroy(tileObject);
		}
		m_TileObjects.Clear();
	}

	/// <summary>
	/// Makes aTarget a soft copy of this board (same tiles and meeples, no objects) and returns it.
	/// </summary>
	public Board CreateSoftCopy(Board aTarget)
	{
		aTarget.Clean();
		aTarget.IsSoftCopy = true;
		m_BoardState.CopyTo(aTarget.m_BoardState);
		return aTarget;
	}
}
