using System.Collections.Generic;
using System.Linq;

public class PlacedTile
{
	public Tile Tile;
	public int X;
	public int Y;
	public int Rotation;
	public Region[] Regions;
}

/// <summary>
/// The tiles on the board by position (north is +Y) and the regions they form. Regions join when
/// matching sides meet; a city or road closes when it has no open side left.
/// </summary>
public class BoardState
{
	private static readonly int[] DX = { 0, 1, 0, -1 };
	private static readonly int[] DY = { 1, 0, -1, 0 };

	private readonly Dictionary<(int, int), PlacedTile> m_Tiles = new Dictionary<(int, int), PlacedTile>();
	private readonly List<PlacedTile> m_Placements = new List<PlacedTile>();
	private readonly List<Region> m_Regions = new List<Region>();
	private readonly List<MeepleData> m_Meeples = new List<MeepleData>();

	public int TileCount => m_Placements.Count;

	public PlacedTile GetTile(int aX, int aY)
	{
		PlacedTile tile;
		return m_Tiles.TryGetValue((aX, aY), out tile) ? tile : null;
	}

	public List<Region> GetAllRootRegions()
	{
		return m_Regions.Where(r => r.Parent == null).ToList();
	}

	public Region GetRegion(int aX, int aY, int aFeature)
	{
		PlacedTile tile = GetTile(aX, aY);
		if (tile == null || aFeature < 0 || aFeature >= tile.Regions.Length)
			return null;
		return tile.Regions[aFeature].Root;
	}

	public int CountNeighbours(int aX, int aY)
	{
		int count = 0;
		for (int dx = -1; dx <= 1; ++dx)
			for (int dy = -1; dy <= 1; ++dy)
				if ((dx != 0 || dy != 0) && GetTile(aX + dx, aY + dy) != null)
					count++;
		return count;
	}

	/// <summary>
	/// The first tile goes anywhere; later ones on a free spot next to a tile, every touching side
	/// matching.
	/// </summary>
	public bool CanPlace(Tile aTile, int aX, int aY, int aRotation)
	{
		if (aTile == null || GetTile(aX, aY) != null)
			return false;
		if (m_Placements.Count == 0)
			return true;
		bool touches = false;
		for (int side = 0; side < 4; ++side)
		{
			PlacedTile other = GetTile(aX + DX[side], aY + DY[side]);
			if (other == null)
				continue;
			touches = true;
			if (aTile.GetEdge(side, aRotation) != other.Tile.GetEdge((side + 2) % 4, other.Rotation))
				return false;
		}
		return touches;
	}

	public List<GameEvent> GetValidPlacements(Tile aTile)
	{
		List<GameEvent> moves = new List<GameEvent>();
		HashSet<(int, int)> seen = new HashSet<(int, int)>();
		foreach (PlacedTile placed in m_Placements)
		{
			for (int side = 0; side < 4; ++side)
			{
				int x = placed.X + DX[side], y = placed.Y + DY[side];
				if (!seen.Add((x, y)))
					continue;
				for (int rotation = 0; rotation < 4; ++rotation)
				{
					if (CanPlace(aTile, x, y, rotation))
						moves.Add(new GameEvent { TileId = aTile.m_Id, X = x, Y = y, Rotation = rotation });
				}
			}
		}
		return moves;
	}

	/// <summary>
	/// Lays the tile (the caller checked CanPlace), joins its regions with the neighbours' and
	/// returns the root regions this tile closed, cloisters around it included.
	/// </summary>
	public List<Region> PlaceTile(Tile aTile, int aX, int aY, int aRotation)
	{
		PlacedTile placed = new PlacedTile { Tile = aTile, X = aX, Y = aY, Rotation = aRotation };
		List<TileFeature> features = aTile.Features;
		placed.Regions = new Region[features.Count];
		Region city = null;
		FieldRegion field = null;
		for (int i = 0; i < features.Count; ++i)
		{
			Region region = features[i].Type == ERegionType.Field ? new FieldRegion(this) : new Region(this, features[i].Type);
			region.AddPart(aX, aY, i);
			for (int side = 0; side < 4; ++side)
				if ((features[i].EdgeMask & (1 << side)) != 0)
					region.OpenEdges++;
			placed.Regions[i] = region;
			m_Regions.Add(region);
			if (region.Type == ERegionType.City)
				city = region;
			else if (region is FieldRegion fieldRegion)
				field = fieldRegion;
		}
		if (city != null && field != null)
			field.AdjacentCities.Add(city);
		m_Tiles[(aX, aY)] = placed;
		m_Placements.Add(placed);

		for (int side = 0; side < 4; ++side)
		{
			PlacedTile other = GetTile(aX + DX[side], aY + DY[side]);
			if (other == null)
				continue;
			int otherSide = (side + 2) % 4;
			List<TileFeature> otherFeatures = other.Tile.Features;
			for (int i = 0; i < features.Count; ++i)
			{
				if (!Tile.Covers(features[i], side, aRotation))
					continue;
				for (int j = 0; j < otherFeatures.Count; ++j)
				{
					if (otherFeatures[j].Type == features[i].Type && Tile.Covers(otherFeatures[j], otherSide, other.Rotation))
						Merge(placed.Regions[i], other.Regions[j]).OpenEdges -= 2;
				}
			}
		}

		List<Region> closed = new List<Region>();
		for (int dx = -1; dx <= 1; ++dx)
		{
			for (int dy = -1; dy <= 1; ++dy)
			{
				PlacedTile tile = GetTile(aX + dx, aY + dy);
				if (tile == null)
					continue;
				foreach (Region region in tile.Regions)
				{
					bool mine = tile == placed && region.Type != ERegionType.Field;
					if ((mine || region.Type == ERegionType.Cloister) && region.IsClosed && !closed.Contains(region.Root))
						closed.Add(region.Root);
				}
			}
		}
		return closed;
	}

	private Region Merge(Region aFirst, Region aSecond)
	{
		Region root = aFirst.Root, other = aSecond.Root;
		if (root == other)
			return root;
		if (root.Parts.Count < other.Parts.Count)
		{
			Region swap = root;
			root = other;
			other = swap;
		}
		other.Parent = root;
		root.Parts.AddRange(other.Parts);
		root.Meeples.AddRange(other.Meeples);
		root.OpenEdges += other.OpenEdges;
		root.Meeples.ForEach(m => m.Region = root);
		if (root is FieldRegion rootField)
			rootField.AdjacentCities.AddRange(((FieldRegion)other).AdjacentCities);
		other.Parts.Clear();
		other.Meeples.Clear();
		return root;
	}

	/// <summary>
	/// Followers and big followers need a region with no meeple on it, an abbot an empty cloister;
	/// a builder (city or road) and a pig (field) join a region where their owner has a follower.
	/// </summary>
	public static bool CanPlaceMeeple(CarcPlayer aPlayer, Region aRegion, EMeepleType aType)
	{
		int left;
		if (aPlayer == null || aRegion == null || !aPlayer.MeeplesLeft.TryGetValue(aType, out left) || left <= 0)
			return false;
		Region root = aRegion.Root;
		bool empty = !root.Meeples.Exists(m => m.IsOnBoard);
		bool mine = root.Meeples.Exists(m => m.IsOnBoard && m.Owner == aPlayer && Region.GetMeepleWeight(m.Type) > 0);
		switch (aType)
		{
			case EMeepleType.Abbot:
				return root.Type == ERegionType.Cloister && empty;
			case EMeepleType.Builder:
				return (root.Type == ERegionType.City || root.Type == ERegionType.Road) && mine && !root.Meeples.Exists(m => m.IsOnBoard && m.Type == aType);
			case EMeepleType.Pig:
				return root.Type == ERegionType.Field && mine && !root.Meeples.Exists(m => m.IsOnBoard && m.Type == aType && m.Owner == aPlayer);
			case EMeepleType.None:
				return false;
		}
		return empty;
	}

	public void AddMeeple(Region aRegion, MeepleData aMeeple)
	{
		Region root = aRegion.Root;
		root.Meeples.Add(aMeeple);
		aMeeple.Region = root;
		aMeeple.IsOnBoard = true;
		m_Meeples.Add(aMeeple);
	}

	/// <summary>
	/// Lays the same tiles in the same order on aTarget and puts the meeples still on the board on
	/// the same places, without scene objects.
	/// </summary>
	public void CopyTo(BoardState aTarget)
	{
		aTarget.Clear();
		foreach (PlacedTile placed in m_Placements)
			aTarget.PlaceTile(placed.Tile, placed.X, placed.Y, placed.Rotation);
		foreach (MeepleData meeple in m_Meeples.Where(m => m.IsOnBoard))
		{
			MeepleData copy = new MeepleData { Owner = meeple.Owner, Type = meeple.Type, TileX = meeple.TileX, TileY = meeple.TileY, Feature = meeple.Feature };
			aTarget.AddMeeple(aTarget.GetRegion(copy.TileX, copy.TileY, copy.Feature), copy);
		}
	}

	public void Clear()
	{
		m_Tiles.Clear();
		m_Placements.Clear();
		m_Regions.Clear();
		m_Meeples.Clear();
	}
}
