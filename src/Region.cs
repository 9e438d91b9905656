using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct RegionPart
{
	public int X;
	public int Y;
	public int Feature;
}

/// <summary>
/// A city, road, field or cloister over one or more tiles. Regions that join point at a root
/// (Parent), which holds the parts, the meeples and the open sides of the whole region.
/// </summary>
public class Region
{
	public int GUID { get; private set; }
	public ERegionType Type { get; private set; }
	public Region Parent;
	public readonly List<RegionPart> Parts = new List<RegionPart>();
	public readonly List<MeepleData> Meeples = new List<MeepleData>();
	public int OpenEdges;

	public bool ViewerActive { get; private set; }
	public Color ViewerColor { get; private set; }
	/// <summary>Every value SpawnPointFX showed, in order.</summary>
	public readonly List<int> ShownPoints = new List<int>();

	protected readonly BoardState m_Board;

	public Region(BoardState aBoard, ERegionType aType)
	{
		m_Board = aBoard;
		Type = aType;
		GUID = IntGuid.NewGuid();
	}

	public Region Root
	{
		get
		{
			if (Parent == null)
				return this;
			Parent = Parent.Root;
			return Parent;
		}
	}

	public int TileCount => Root.Parts.Select(p => p.X * 100000 + p.Y).Distinct().Count();

	public virtual bool IsClosed
	{
		get
		{
			Region root = Root;
			if (Type == ERegionType.Cloister)
				return m_Board.CountNeighbours(root.Parts[0].X, root.Parts[0].Y) == 8;
			return root.OpenEdges <= 0;
		}
	}

	/// <summary>
	/// City: two per tile when closed, one otherwise. Road: one per tile. Cloister: one plus one per
	/// neighbouring tile.
	/// </summary>
	public virtual int GetPoints()
	{
		Region root = Root;
		switch (Type)
		{
			case ERegionType.City:
				return root.IsClosed ? root.TileCount * 2 : root.TileCount;
			case ERegionType.Road:
				return root.TileCount;
			case ERegionType.Cloister:
				return 1 + m_Board.CountNeighbours(root.Parts[0].X, root.Parts[0].Y);
		}
		return 0;
	}

	public static int GetMeepleWeight(EMeepleType aType)
	{
		switch (aType)
		{
			case EMeepleType.Follower:
			case EMeepleType.Abbot:
				return 1;
			case EMeepleType.BigFollower:
				return 2;
		}
		return 0;
	}

	public void AddPart(int aX, int aY, int aFeature)
	{
		Root.Parts.Add(new RegionPart { X = aX, Y = aY, Feature = aFeature });
	}

	/// <summary>
	/// The players with the most meeple weight in the region (a big follower counts two; builders
	/// and pigs do not count).
	/// </summary>
	public List<CarcPlayer> GetRegionOwners()
	{
		Dictionary<CarcPlayer, int> weights = new Dictionary<CarcPlayer, int>();
		foreach (MeepleData meeple in Root.Meeples)
		{
			int weight = GetMeepleWeight(meeple.Type);
			if (weight <= 0 || meeple.Owner == null)
				continue;
			int current;
			weights.TryGetValue(meeple.Owner, out current);
			weights[meeple.Owner] = current + weight;
		}
		if (weights.Count == 0)
			return new List<CarcPlayer>();
		int max = weights.Values.Max();
		return weights.Where(w => w.Value == max).Select(w => w.Key).ToList();
	}

	/// <summary>
	/// Colours the region with its owners' colour (their mean when they tie), or clears it.
	/// </summary>
	public void ActivateRegionViewer(bool aActive, bool aForceRefresh)
	{
		if (ViewerActive == aActive && !aForceRefresh)
			return;
		ViewerActive = aActive;
		Color color = new Color(1f, 1f, 1f, 0f);
		List<CarcPlayer> owners = GetRegionOwners();
		if (aActive && owners.Count > 0)
		{
			color = new Color(owners.Average(o => o.PlayerColor.r), owners.Average(o => o.PlayerColor.g), owners.Average(o => o.PlayerColor.b), 1f);
		}
		ViewerColor = color;
	}

	/// <summary>
	/// -1 shows the region's points, any other value shows that value.
	/// </summary>
	public void SpawnPointFX(MeepleData aMeeple, int aPoints)
	{
		int shown = aPoints < 0 ? GetPoints() : aPoints;
		ShownPoints.Add(shown);
		if (ApplicationManager.useDebugLog)
			Debug.Log("Region::SpawnPointFX " + GUID + " " + shown + (aMeeple != null && aMeeple.Owner != null ? " for " + aMeeple.Owner.Name : ""));
	}
}
