using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A field never closes. At the end it is worth three points per closed city it touches.
/// </summary>
public class FieldRegion : Region
{
	public readonly List<Region> AdjacentCities = new List<Region>();

	public FieldRegion(BoardState aBoard) : base(aBoard, ERegionType.Field)
	{
	}

	public override bool IsClosed => false;

	public override int GetPoints()
	{
		FieldRegion root = (FieldRegion)Root;
		return 3 * root.AdjacentCities.Select(c => c.Root).Distinct().Count(c => c.IsClosed);
	}
}
