using allalor.screenmanager;

/// <summary>
/// The expansions shown on the store, each opening its StoreProductScreen.
/// </summary>
public class ShopScreen : BaseScreen {
	void Start() {
		foreach (StoreItem item in MonoSingleton<CarcaStoreDataManager>.Instance.m_StoreItems) {
			if (item.VisibleOnStore) {
				EGameVersion version = item.Version;
				ScreenLayouts.MakeButton(transform, "Product_" + version, LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, item.TitleKey), () => ShowScreenAndCloseCurrent(EScreen.StoreProductScreen, true, new object[] { version }));
			}
		}
	}

	public void OnBackClick() {
		ScreenLayouts.BackToMainMenu(this);
	}
}
