using System.Collections.Generic;

/// <summary>
/// The store catalogue. Forced unlocks apply only while UseForceExpansionUnlock is on.
/// </summary>
public class CarcaStoreDataManager : MonoSingleton<CarcaStoreDataManager> {
	public List<StoreItem> m_StoreItems = new List<StoreItem>();
	public bool UseForceExpansionUnlock = false;
	public List<EGameVersion> ForceExpansionUnlock = new List<EGameVersion>();

	/// <summary>
	/// A version missing from the catalogue gets an item titled with its name, neither
	/// purchasable nor visible.
	/// </summary>
	public StoreItem GetStoreItem(EGameVersion aVersion) {
		StoreItem item = m_StoreItems.Find(i => i.Version == aVersion);
		if (item == null) {
			item = new StoreItem { Version = aVersion, TitleKey = aVersion.ToString() };
			m_StoreItems.Add(item);
		}
		return item;
	}
}
