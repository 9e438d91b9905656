using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class TileDropAnimParam
{
	public float _MeepleAbductionTime = 0.6f;
	public AnimationCurve _MeepleAlienAbductionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
}

/// <summary>
/// The tile sets of the game's versions and the pile of tiles left. The first tile of the base set
/// is the start tile and stays out of the pile.
/// </summary>
public class TileManager : MonoSingleton<TileManager>
{
	// Sides north, east, south, west (C city, R road, F field), M for a cloister, then the copies.
	private static readonly Dictionary<EGameVersion, string[]> s_TileSets = new Dictionary<EGameVersion, string[]>
	{
		{ EGameVersion.Base, new[] { "CRFR 4", "FRFR 8", "FFRR 9", "FRRR 4", "RRRR 1", "CFFF 5", "CCFF 5", "CFCF 3", "CCCF 4", "CCCC 1", "CCRR 5", "CRRF 3", "CFRR 3", "CRRR 3", "FFFFM 4", "FFRFM 2" } },
		{ EGameVersion.Abbot, new[] { "FFFFM 2", "FFRFM 2", "CFFFM 2" } },
		{ EGameVersion.BigMeeple, new[] { "CCCR 2", "CRCR 2", "CCRR 2" } },
		{ EGameVersion.FarmersAndPigs, new[] { "FFFF 2", "FRFF 2", "CFFR 2" } },
		{ EGameVersion.Lakes, new[] { "FRFR 2", "CFRF 2", "RRFF 2" } },
		{ EGameVersion.Towers, new[] { "CRCF 2", "CCFR 2", "RFRFM 2" } },
	};

	public TileDropAnimParam _TileDropAnimParam = new TileDropAnimParam();
	/// <summary>0 shuffles differently each game.</summary>
	public int m_RandomSeed;

	private readonly Dictionary<EGameVersion, List<Tile>> m_LoadedSets = new Dictionary<EGameVersion, List<Tile>>();
	private readonly List<Tile> m_TilesLeft = new List<Tile>();

	public Tile StartTile { get; private set; }

	public List<Tile> TilesLeft => m_TilesLeft;

	public IEnumerator LoadTileMapTilesInstances(EGameVersion aVersion)
	{
		string[] definitions;
		if (m_LoadedSets.ContainsKey(aVersion) || !s_TileSets.TryGetValue(aVersion, out definitions))
			yield break;
		List<Tile> tiles = new List<Tile>();
		for (int i = 0; i < definitions.Length; ++i)
		{
			string[] parts = definitions[i].Split(' ');
			int copies = int.Parse(parts[1]);
			for (int copy = 0; copy < copies; ++copy)
				tiles.Add(new Tile(aVersion + "_" + i + "_" + copy, parts[0].Substring(0, 4), parts[0].EndsWith("M"), aVersion));
		}
		m_LoadedSets[aVersion] = tiles;
		yield return null;
	}

	/// <summary>
	/// Builds the pile from every loaded set, in version order, shuffled when asked; an online game's
	/// pile is shuffled from its game id, so every player's device deals the same one.
	/// </summary>
	public void SetTypeTileLeft(bool aShuffle)
	{
		m_TilesLeft.Clear();
		for (int i = 0; i < (int)EGameVersion.Last; ++i)
		{
			List<Tile> tiles;
			if (m_LoadedSets.TryGetValue((EGameVersion)i, out tiles))
				m_TilesLeft.AddRange(tiles);
		}
		StartTile = m_TilesLeft.Count > 0 ? m_TilesLeft[0] : null;
		if (StartTile != null)
			m_TilesLeft.RemoveAt(0);
		if (!aShuffle)
			return;
		CarcGameInfo info = MonoSingleton<GameManager>.Instance.GameInfo;
		int seed = m_RandomSeed != 0 || !info.IsOnline ? m_RandomSeed : MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.CurrentGameDetails.game_id.GetHashCode();
		System.Random random = seed != 0 ? new System.Random(seed) : new System.Random();
		for (int i = m_TilesLeft.Count - 1; i > 0; --i)
		{
			int j = random.Next(i + 1);
			Tile swap = m_TilesLeft[i];
			m_TilesLeft[i] = m_TilesLeft[j];
			m_TilesLeft[j] = swap;
		}
	}

	/// <summary>
	/// The next tile of the pile that fits somewhere on the board; tiles that fit nowhere are set
	/// aside. It stays first in the pile until TakeTile lays it. Null once the pile is empty.
	/// </summary>
	public Tile DrawTile(BoardState aBoard)
	{
		while (m_TilesLeft.Count > 0)
		{
			Tile tile = m_TilesLeft[0];
			if (aBoard == null || aBoard.GetValidPlacements(tile).Count > 0)
				return tile;
			m_TilesLeft.RemoveAt(0);
		}
		return null;
	}

	public Tile GetTileById(string aId)
	{
		foreach (List<Tile> tiles in m_LoadedSets.Values)
		{
			Tile tile = tiles.Find(t => t.m_Id == aId);
			if (tile != null)
				return tile;
		}
		return null;
	}

	public Tile TakeTile(string aId)
	{
		Tile tile = GetTileById(aId);
		m_TilesLeft.Remove(tile);
		return tile;
	}

	public List<string> GetTilesLeftIds()
	{
		return m_TilesLeft.Select(t => t.m_Id).ToList();
	}

	public void RestoreTilesLeft(List<string> aIds)
	{
		m_TilesLeft.Clear();
		m_TilesLeft.AddRange(aIds.Select(GetTileById).Where(t => t != null));
	}

	public void ResetTileManager()
	{
		m_LoadedSets.Clear();
		m_TilesLeft.Clear();
		StartTile = null;
	}
}
