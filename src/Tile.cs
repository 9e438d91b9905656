using System;
using System.Collections.Generic;

public enum ERegionType
{
	City,
	Road,
	Field,
	Cloister
}

/// <summary>
/// One region of a tile: the sides it reaches (bit 0 north, 1 east, 2 south, 3 west, unrotated).
/// </summary>
public class TileFeature
{
	public ERegionType Type;
	public int EdgeMask;
}

/// <summary>
/// A tile: its four sides (north, east, south, west; C city, R road, F field) and an optional
/// cloister. All city sides form one city. Two road sides form one road; one, three or four road
/// sides each end at the centre. The field takes every field and road side.
/// </summary>
[Serializable]
public class Tile
{
	public string m_Id;
	public string m_Edges = "FFFF";
	public bool m_Cloister;
	public EGameVersion m_Version;

	[NonSerialized]
	private List<TileFeature> m_Features;

	public Tile()
	{
	}

	public Tile(string aId, string aEdges, bool aCloister, EGameVersion aVersion)
	{
		m_Id = aId;
		m_Edges = aEdges;
		m_Cloister = aCloister;
		m_Version = aVersion;
	}

	/// <summary>
	/// The side type facing aSide once the tile is turned aRotation quarter turns clockwise.
	/// </summary>
	public char GetEdge(int aSide, int aRotation)
	{
		return m_Edges[((aSide - aRotation) % 4 + 4) % 4];
	}

	public static bool Covers(TileFeature aFeature, int aSide, int aRotation)
	{
		return (aFeature.EdgeMask & (1 << (((aSide - aRotation) % 4 + 4) % 4))) != 0;
	}

	public List<TileFeature> Features
	{
		get
		{
			if (m_Features != null)
				return m_Features;
			m_Features = new List<TileFeature>();
			int city = 0, sides = 0;
			List<int> roads = new List<int>();
			for (int side = 0; side < 4; ++side)
			{
				char edge = m_Edges[side];
				if (edge == 'C')
					city |= 1 << side;
				else
					sides |= 1 << side;
				if (edge == 'R')
					roads.Add(1 << side);
			}
			if (city != 0)
				m_Features.Add(new TileFeature { Type = ERegionType.City, EdgeMask = city });
			if (roads.Count == 2)
				m_Features.Add(new TileFeature { Type = ERegionType.Road, EdgeMask = roads[0] | roads[1] });
			else
				roads.ForEach(r => m_Features.Add(new TileFeature { Type = ERegionType.Road, EdgeMask = r }));
			if (sides != 0)
				m_Features.Add(new TileFeature { Type = ERegionType.Field, EdgeMask = sides });
			if (m_Cloister)
				m_Features.Add(new TileFeature { Type = ERegionType.Cloister, EdgeMask = 0 });
			return m_Features;
		}
	}
}
