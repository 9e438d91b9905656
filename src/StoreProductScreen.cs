using allalor.screenmanager;
using TMPro;

/// <summary>
/// One expansion of the store with its Buy button. Infos: the expansion, then, from the game
/// filter, the game list screen and its filter, which Back returns to (else Back opens the shop).
/// The store's answer goes to GameManager.BuyNewContentSucess or BuyNewContentFail.
/// </summary>
public class StoreProductScreen : BaseScreen {
	public TextMeshProUGUI m_TitleText;

	private EGameVersion m_Expansion;
	private object[] m_From;

	public override void SetInfos(object aInfos) {
		object[] infos = (object[])aInfos;
		m_Expansion = (EGameVersion)infos[0];
		m_From = infos.Length > 1 ? (object[])infos[1] : null;
		m_TitleText.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItem(m_Expansion).TitleKey);
		base.SetInfos(aInfos);
	}

	public void OnBuyClick() {
		AppStore.Purchase(m_Expansion.ToString(), aPaid => {
			if (aPaid) {
				MonoSingleton<GameManager>.Instance.BuyNewContentSucess(m_Expansion, true);
			} else {
				MonoSingleton<GameManager>.Instance.BuyNewContentFail(m_Expansion, true);
			}
		});
	}

	public void OnBackClick() {
		if (m_From != null) {
			((GameListScreen)m_From[0]).Show((GameFilter)m_From[1]);
			Close();
		} else {
			ShowScreenAndCloseCurrent(EScreen.ShopScreen);
		}
	}
}
