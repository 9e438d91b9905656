using allalor.screenmanager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One newly unlocked achievement: its name, icon and the player's colour; Continue closes it.
/// </summary>
public class AchievementUnlockedScreen : BaseScreen {
	public TextMeshProUGUI m_NameText;
	public Image m_Icon;
	public Image m_Background;
	public Button m_ContinueBtn;

	protected override void Awake() {
		base.Awake();
		m_ContinueBtn.onClick.AddListener(Close);
	}

	public void Initialize(string aNameId, Sprite aIcon, Color aColor) {
		m_NameText.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, aNameId);
		m_Icon.sprite = aIcon;
		m_Background.color = aColor;
	}
}
