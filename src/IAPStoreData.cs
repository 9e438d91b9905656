/*
 * Records bought store versions in a serializable list that IsBuy checks by membership.
 */
using System.Collections.Generic;

/// <summary>
/// The store items bought.
/// </summary>
[System.Serializable]
public class IAPStoreData {
	public List<EGameVersion> m_BoughtItems = new List<EGameVersion>();

	public void BuyItem(EGameVersion aItem) {
		// A repeat purchase leaves the list unchanged.
		if (!m_BoughtItems.Contains(aItem)) {
			m_BoughtItems.Add(aItem);
		}
	}

	public bool IsBuy(EGameVersion aItem) {
		return m_BoughtItems.Contains(aItem);
	}
}
