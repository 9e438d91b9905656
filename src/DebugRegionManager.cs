using System.Collections.Generic;

/// <summary>
/// A debugging aid: once created it keeps the regions the main board forms, until Reset.
/// </summary>
public class DebugRegionManager : MonoSingleton<DebugRegionManager>
{
	public readonly List<Region> m_Regions = new List<Region>();

	public void Track(Region aRegion)
	{
		if (!m_Regions.Contains(aRegion))
			m_Regions.Add(aRegion);
	}

	public void Reset()
	{
		m_Regions.Clear();
	}
}
