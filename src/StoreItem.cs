/// <summary>
/// One item of the store catalogue: an expansion with its title key (UI_HUD section).
/// </summary>
[System.Serializable]
public class StoreItem {
	public EGameVersion Version { get; set; }
	public string TitleKey { get; set; }
	public bool CanBePurchased { get; set; }
	public bool VisibleOnStore { get; set; }
}
